using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik_common.Helpers;

internal partial class TextBox2 : IDisposable
{
    internal readonly TextSprite Frame;
    internal int Index;
    internal bool IsFocused;
    internal string Text;
    protected Sprite cursorSprite;
    protected bool isReadOnly;
    protected bool isMultiline;
    private bool hasChanged;
    public bool IsOpen;
    private int selectionStart;
    private int selectionLength;
    internal float Padding;
    internal fenvivik.Input.TextInputControl Input;
    private FocusChangedHandler onFocus;
    private FocusChangedHandler onCommit;
    private FocusChangedHandler onChange;
    private float scrollOffset;
    private float maxWidth;
    internal TextSprite Placeholder;
    private bool initialized;
    internal List<Sprite> Children = new List<Sprite>();
    internal Color Tint = Color.White;
    internal int Spacing = 2;
    private Color focusedBackground = new Color(50, 50, 50, 200);
    private Color idleBackground = new Color(50, 50, 50, 80);
    internal bool IsEnabled = true;

    public TextBox2(string text, float textSize, Vector2 position, float width, float depth = 1f, bool isPassword = false)
    {
        // Set before the cursor and placeholder are built from textSize.
        SetTextSize(textSize);
        maxWidth = width;

        Frame = new TextSprite(string.Empty, textSize, position, new Vector2(width, 0f), depth, true, Color.White, false);
        Frame.SetBackgroundEnabled(true);
        Frame.SetBackgroundColour(idleBackground);
        Frame.SetTextColour(Color.White);
        Frame.Alignment = DrawLayer.Left;
        Frame.IsClickable = true;
        // Hidden at first, so SetText at the end of the constructor decides what first appears.
        Frame.IsHidden = true;
        Frame.SetBorderColour(new Color(180, 180, 180));
        Frame.lineCount = 2;

        // Depth offsets of 0.001 and 0.002 keep the cursor and placeholder drawn in a fixed order
        // relative to the frame.
        cursorSprite = new Sprite(GameBase.WhitePixel, SpriteType.Standard, Anchor.TopLeft, Origin2.Default, position, depth + 0.001f, true, Color.TransparentWhite, null);
        cursorSprite.Size = new Vector2(2f, textSize * 1.5f);
        cursorSprite.SetAlwaysDraw(true);
        // Cursor is shifted down by Spacing (2 by default); the placeholder is then placed at this
        // shifted vector.
        cursorSprite.Velocity.Y += Spacing;
        Children.Add(cursorSprite);

        if (isPassword)
            Input = new PasswordInputControl(this);
        else
            Input = new fenvivik.Input.TextInputControl(this);

        Input.AddTextChangedHandler(new StringDelegate(OnTextChanged));
        Input.AddCommitHandler(new VoidDelegate(OnCommit));
        Input.AddCancelHandler(new VoidDelegate(OnCancel));

        Placeholder = new TextSprite(string.Empty, textSize, cursorSprite.Velocity, depth + 0.002f, true, Color.PaleVioletRed);
        Children.Add(Placeholder);

        // Marked initialized before Owner and the handlers are attached, so handlers that fire
        // during SetText see a ready box.
        initialized = true;
        Input.Owner = this;

        Frame.AddClickHandler(new EventHandler(OnFrameClicked));
        InputState.AddHandler(GameState.KeyPress, new fenvivik.Input.InputHandlerDelegate(OnKeyInput), MatrixElement.High, InputMode.Keyboard);

        Input.AddTextChangedHandler(new EventHandler(OnInputEvent));
        Input.OnKey += new System.Windows.Forms.KeyEventHandler(OnInputEvent);

        Children.Add(Frame);
        // Runs last, after every handler is attached, so the initial text passes through the same
        // change handlers as typed text.
        SetText(text);
    }

    ~TextBox2()
    {
        // Finalizer path passes true; Dispose passes false after suppressing finalization, so
        // Release runs once per object.
        Release(true);
    }

    public void Dispose()
    {
        // Handlers are cleared first so nothing calls back into the owner while cleanup is
        // pending.
        onCommit = null;
        onChange = null;
        onFocus = null;
        // Cleanup is queued on the scheduler rather than run here, so it happens on the
        // scheduler's turn instead of inside the caller.
        GameBase.Scheduler.Add(new VoidDelegate(Cleanup), false);
        GC.SuppressFinalize(this);
        Release(false);
    }

    internal delegate void FocusChangedHandler(TextBox2 sender, bool focused);
}
