using System;
using System.Windows.Forms;
using fenvivik_common.Helpers;

namespace fenvivik.Input
{
    /// <summary>
    /// Joins a game text box to its hidden window text box: typed text, Enter (commit) and Escape
    /// (cancel) come back as handlers.
    /// </summary>
    internal class TextInputControl : IDisposable
    {
        internal readonly ImeTextBox InnerTextBox = new ImeTextBox();
        internal TextBox2 Owner;
        internal event KeyEventHandler OnKey;

        private StringDelegate textChanged;
        private EventHandler textChangedEvent;
        private VoidDelegate textChangedVoid;
        private VoidDelegate commit;
        private VoidDelegate cancel;

        internal TextInputControl(TextBox2 owner)
        {
            Owner = owner;
            InnerTextBox.TextChanged += (s, e) =>
            {
                textChangedVoid?.Invoke();
                textChanged?.Invoke(Text);
                textChangedEvent?.Invoke(this, e);
            };
            InnerTextBox.KeyDown += (s, e) =>
            {
                OnKey?.Invoke(this, e);
                if (e.KeyCode == Keys.Enter)
                    commit?.Invoke();
                else if (e.KeyCode == Keys.Escape)
                    cancel?.Invoke();
            };
            lock (InputState.textInputControls)
                InputState.textInputControls.Add(this);
        }

        public virtual string Text
        {
            get => InnerTextBox.Text;
            set
            {
                if (InnerTextBox.Text != value)
                    InnerTextBox.Text = value ?? string.Empty;
            }
        }

        internal bool IsFocused => InputState.focusedTextInput == this;

        internal void AddTextChangedHandler(StringDelegate handler) => textChanged += handler;

        internal void AddTextChangedHandler(EventHandler handler) => textChangedEvent += handler;

        internal void SetTextChangedHandler(VoidDelegate handler) => textChangedVoid = handler;

        internal void AddCommitHandler(VoidDelegate handler) => commit += handler;

        internal void AddCancelHandler(VoidDelegate handler) => cancel += handler;

        /// <summary>
        /// Moves the window's keyboard focus to the hidden box, with the caret at the end.
        /// </summary>
        internal void Focus()
        {
            InputState.focusedTextInput = this;
            fenvivik.Framework.GameWindow form = GameBase.Form;
            if (form == null)
                return;
            RunOnWindow(form, () =>
            {
                if (InnerTextBox.Parent != form)
                    form.Controls.Add(InnerTextBox);
                InnerTextBox.Focus();
                InnerTextBox.SelectionStart = InnerTextBox.TextLength;
            });
        }

        /// <summary>
        /// Gives the keyboard back to the game window.
        /// </summary>
        internal void Unfocus()
        {
            if (InputState.focusedTextInput == this)
                InputState.focusedTextInput = null;
            fenvivik.Framework.GameWindow form = GameBase.Form;
            if (form != null && InnerTextBox.Parent == form)
                RunOnWindow(form, () => form.GlControl.Focus());
        }

        private static void RunOnWindow(Form form, MethodInvoker action)
        {
            if (form.InvokeRequired)
                form.BeginInvoke(action);
            else
                action();
        }

        public void Dispose()
        {
            Unfocus();
            lock (InputState.textInputControls)
                InputState.textInputControls.Remove(this);
            fenvivik.Framework.GameWindow form = GameBase.Form;
            if (form != null && InnerTextBox.Parent == form)
                RunOnWindow(form, () => { form.Controls.Remove(InnerTextBox); InnerTextBox.Dispose(); });
            else
                InnerTextBox.Dispose();
        }
    }
}
