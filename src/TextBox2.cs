/*
 * A single-line text field made of a Frame text sprite, a thin cursor and a placeholder, with
 * typing handled by a TextInputControl (a password variant when asked) that holds the real text.
 * Text changes come back through OnTextChanged, which copies the inner text, shows the given
 * string, moves the cursor and notifies the change and text handlers. SetFocus hands the keyboard
 * between boxes and recolours the frame and cursor, and while focused, a key handler claims key
 * presses. Dispose drops the handlers, releases the input control and schedules the child sprites'
 * disposal on the game thread.
 */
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
        // Frame does not exist yet, so this only records the size.
        SetTextSize(textSize);
        maxWidth = width;

        // Starts empty; SetText at the end of the constructor fills it.
        Frame = new TextSprite(string.Empty, textSize, position, new Vector2(width, 0f), depth, true, Color.White, false);
        Frame.SetBackgroundEnabled(true);
        Frame.SetBackgroundColour(idleBackground);
        Frame.SetTextColour(Color.White);
        Frame.Alignment = DrawLayer.Left;
        Frame.IsClickable = true;
        // Clickable across its width at the cursor's height, also while empty (no text image to hit).
        Frame.HitboxSize = new Vector2(width, textSize * 1.5f);
        Frame.IsHidden = true;
        Frame.SetBorderColour(new Color(180, 180, 180));
        Frame.lineCount = 2;

        // Just above the frame in depth, and invisible until focus sets its tint.
        cursorSprite = new Sprite(GameBase.WhitePixel, SpriteType.Standard, Anchor.TopLeft, Origin2.Default, position, depth + 0.001f, true, Color.TransparentWhite, null);
        cursorSprite.Size = new Vector2(2f, textSize * 1.5f);
        cursorSprite.SetAlwaysDraw(true);
        // Sits Spacing (2) below the given position.
        cursorSprite.Velocity.Y += Spacing;
        Children.Add(cursorSprite);

        if (isPassword)
            Input = new PasswordInputControl(this);
        else
            Input = new fenvivik.Input.TextInputControl(this);

        Input.AddTextChangedHandler(new StringDelegate(OnTextChanged));
        Input.AddCommitHandler(new VoidDelegate(OnCommit));
        Input.AddCancelHandler(new VoidDelegate(OnCancel));

        // Velocity is a struct, so the placeholder takes the cursor's position at this moment and
        // does not follow later cursor moves.
        Placeholder = new TextSprite(string.Empty, textSize, cursorSprite.Velocity, depth + 0.002f, true, Color.PaleVioletRed);
        Children.Add(Placeholder);

        // From here on UpdateCursor does its work, and Owner lets other boxes' SetFocus reach this
        // one.
        initialized = true;
        Input.Owner = this;

        Frame.AddClickHandler(new EventHandler(OnFrameClicked));
        InputState.RegisterHandler(GameState.KeyPress, new fenvivik.Input.InputHandlerDelegate(OnKeyInput), MatrixElement.High, InputMode.Keyboard);

        // Text changes and key events both move the cursor.
        Input.AddTextChangedHandler(new EventHandler(OnInputEvent));
        Input.OnKey += new System.Windows.Forms.KeyEventHandler(OnInputEvent);

        Children.Add(Frame);
        // Runs last, so OnTextChanged finds every sprite in place.
        SetText(text);
    }

    ~TextBox2()
    {
        // Only the key handler is unregistered; the input control is left alone on the finalizer
        // thread.
        Release(true);
    }

    public void Dispose()
    {
        // Handlers are cleared first, so none runs during teardown, including during the focus
        // change in Release.
        onCommit = null;
        onChange = null;
        onFocus = null;
        // Sprite disposal waits for the game thread.
        GameBase.Scheduler.Add(new VoidDelegate(Cleanup), false);
        GC.SuppressFinalize(this);
        Release(false);
    }

    internal delegate void FocusChangedHandler(TextBox2 sender, bool focused);

    private float textSize;
    private StringDelegate onText;

    internal event FocusChangedHandler OnFocusChanged
    {
        add => onFocus += value;
        remove => onFocus -= value;
    }

    internal void AddFocusChangedHandler(FocusChangedHandler handler) => onFocus += handler;

    internal void AddChangeHandler(FocusChangedHandler handler) => onChange += handler;

    /// <summary>
    /// Handlers given the (unmasked) text after every change.
    /// </summary>
    internal void AddTextHandler(StringDelegate handler) => onText += handler;

    internal string GetText() => Text;

    internal bool IsActive() => IsFocused;

    internal void SetActive(bool active) => SetFocus(active);

    internal void SetAcceptsInput(bool accepts)
    {
        IsEnabled = accepts;
        // Disabling also drops focus; enabling does not take it.
        if (!accepts)
            SetFocus(false);
    }

    internal void SetFocusedBackground(Color colour)
    {
        focusedBackground = colour;
        // Applied at once only when the box is in the matching state; otherwise the colour is used
        // at the next focus change. SetIdleBackground works the same way.
        if (IsFocused) Frame.SetBackgroundColour(colour);
    }

    internal void SetIdleBackground(Color colour)
    {
        idleBackground = colour;
        if (!IsFocused) Frame.SetBackgroundColour(colour);
    }

    private void SetTextSize(float size)
    {
        textSize = size;
        Frame?.SetTextSize(size);
    }

    internal void SetText(string text)
    {
        // Null becomes empty text.
        text = text ?? string.Empty;
        // Equal text still calls OnTextChanged directly, so the frame, cursor and handlers
        // refresh.
        if (Input.InnerTextBox.Text != text)
            Input.Text = text;
        else
            OnTextChanged(Input.Text);
    }

    /// <summary>
    /// Takes the keyboard (the hidden window box gets the typing) or gives it back.
    /// </summary>
    internal void SetFocus(bool focused)
    {
        // A box marked focused by its screen (IsFocused set directly) has not taken the keyboard yet.
        if ((IsFocused == focused && Input.IsFocused == focused) || (focused && (!IsEnabled || isReadOnly)))
            return;
        IsFocused = focused;
        if (focused)
        {
            // Walks a copy of the list; any other box marked focused gives up focus first, leaving
            // one focused box.
            foreach (fenvivik.Input.TextInputControl other in InputState.textInputControls.ToArray())
                if (other != Input && other.Owner != null && other.Owner.IsFocused)
                    other.Owner.SetFocus(false);
            Input.Focus();
        }
        else
            Input.Unfocus();
        Frame.SetBackgroundColour(focused ? focusedBackground : idleBackground);
        cursorSprite.Tint = focused ? Tint : Color.TransparentWhite;
        // Handlers run after the visuals have changed.
        onFocus?.Invoke(this, focused);
    }

    private void OnTextChanged(string shown)
    {
        // Text is the inner box's text, while the frame shows the string it was given.
        Text = Input.InnerTextBox.Text;
        hasChanged = true;
        Frame.SetText(shown);
        UpdateCursor();
        // Change handlers get false; commit handlers get true.
        onChange?.Invoke(this, false);
        onText?.Invoke(Text);
    }

    private void UpdateCursor()
    {
        if (!initialized)
            return;
        // The cursor follows the text width, capped two pixels short of the box: a 250-wide text
        // in a 200-wide box places it 198 plus Padding from the frame.
        cursorSprite.Velocity.X = Frame.Velocity.X + Padding + Math.Min(Frame.MeasureText(true).X, maxWidth - 2);
    }

    /// <summary>
    /// Enter: handlers see the text as confirmed; a box that is not kept open gives up the keyboard.
    /// </summary>
    private void OnCommit()
    {
        onCommit?.Invoke(this, true);
        if (!IsOpen)
            SetFocus(false);
    }

    private void OnCancel()
    {
        if (!IsOpen)
            SetFocus(false);
    }

    private void OnFrameClicked(object sender, EventArgs e)
    {
        SetFocus(true);
    }

    /// <summary>
    /// While the box has the keyboard, key presses are its own and not the game's.
    /// </summary>
    private bool OnKeyInput(object sender, EventArgs e)
    {
        return IsFocused;
    }

    private void OnInputEvent(object sender, EventArgs e)
    {
        UpdateCursor();
    }

    private void Release(bool isFinalizing)
    {
        // A new delegate for the same method equals the registered one, so the handler is found.
        InputState.UnregisterHandler(new fenvivik.Input.InputHandlerDelegate(OnKeyInput));
        // Focus and the input control are handled only on Dispose, not from the finalizer.
        if (!isFinalizing)
        {
            if (IsFocused)
                SetFocus(false);
            Input.Dispose();
        }
    }

    private void Cleanup()
    {
        // Children are the cursor, the placeholder and the frame.
        foreach (Sprite sprite in Children)
            sprite.Dispose();
    }
}
