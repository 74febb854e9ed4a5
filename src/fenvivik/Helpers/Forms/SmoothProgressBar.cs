/*
 * A thin progress bar that eases its drawn width toward the set value on a roughly 60 Hz timer,
 * and pulses its opacity while the value sits at the minimum. The Value, Minimum and Maximum
 * setters keep progressValue within range and invalidate the control. The timer tick moves
 * animatedValue, and OnPaint fills that fraction of the width.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace fenvivik.Helpers.Forms
{
    public class SmoothProgressBar : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// The timer is added to components so that Dispose also disposes it. A 16 ms interval
        /// gives about 60 ticks a second.
        /// </summary>
        public SmoothProgressBar() : base()
        {
            BackColor = Color.FromArgb(85, 85, 85);
            InitializeComponent();
            components.Add(animationTimer);
            animationTimer.Interval = 16;
            animationTimer.Tick += AnimationTimerTick;
            animationTimer.Start();
            DoubleBuffered = true;
        }

        /// <summary>
        /// The fraction of the width actually drawn, trailing ValueAsFraction. completionPulse is
        /// the sine phase of the pulse, and a non-zero phase marks that a pulse has been running.
        /// </summary>
        private float animatedValue;
        private float completionPulse;
        Timer animationTimer = new Timer();
        private int maximumValue = 100;

        private int minimumValue;
        private int progressValue;

        private IContainer components;

        private Color progressBarColor = Color.FromArgb(255, 102, 170);

        /// <summary>
        /// Maps the value onto 0 to 1: with a range of 0 to 100 and a value of 25, it returns 0.25.
        /// When minimum equals maximum, the float division gives NaN, which fails both comparisons
        /// in the tick, so nothing animates.
        /// </summary>
        private float ValueAsFraction()
        {
            return (float)(progressValue - minimumValue) / (maximumValue - minimumValue);
        }

        /// <summary>
        /// At or below the minimum, the bar is drawn full width and the phase advances 0.05 per
        /// tick, completing one sine cycle in about 126 ticks. Otherwise, while the drawn fraction
        /// is more than 0.005 off, each tick closes 10 percent of the gap: from 0 toward 0.5 it
        /// goes 0.05, 0.095 and so on.
        /// </summary>
        private void AnimationTimerTick(object sender, System.EventArgs e)
        {
            if (ValueAsFraction() <= 0)
            {
                completionPulse += 0.05f;
                animatedValue = 1;
                Invalidate();
                return;
            }
            if (System.Math.Abs(animatedValue - ValueAsFraction()) > 0.005f)
            {
                if (completionPulse != 0)
                {
                    //reset pulse on next step
                    animatedValue = (PulseOpacity() > 0.5 ? 1 : 0);
                    completionPulse = 0;
                }
                else
                {
                    animatedValue = (animatedValue * 0.9f + ValueAsFraction() * 0.1f);
                }
                Invalidate();
            }
        }

        /// <summary>
        /// The sine of the phase, clipped at 0, so the bar is visible for half of each cycle and
        /// hidden for the other half.
        /// </summary>
        private float PulseOpacity()
        {
            return (float)System.Math.Max(0, System.Math.Sin(completionPulse));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Alpha is 255 normally and follows the pulse at the minimum. One pixel is added to
            // the width, so a sliver is drawn even at 0.
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(ValueAsFraction() <= 0 ? (int)(255*PulseOpacity()) : 255, progressBarColor)))
            {
                RectangleF rect = ClientRectangle;
                rect.Width = 1 + rect.Width*animatedValue;
                e.Graphics.FillRectangle(brush, rect);
            }
        }


        #region Properties

        public int Minimum
        {
            get { return minimumValue; }
            set
            {
                // Negative values become 0. A minimum above the maximum raises the maximum to
                // match, and the value is pulled up into range.
                if (value < 0)
                    value = 0;

                if (value > maximumValue)
                    maximumValue = value;

                minimumValue = value;

                if (progressValue < minimumValue)
                    progressValue = minimumValue;

                Invalidate();
            }
        }

        public int Maximum
        {
            get { return maximumValue; }
            set
            {
                // A maximum below the minimum lowers the minimum to match, and a value above the
                // new maximum is cut down to it.
                if (value < minimumValue)
                    minimumValue = value;

                maximumValue = value;

                if (progressValue > maximumValue)
                    progressValue = maximumValue;

                Invalidate();
            }
        }

        public int Value
        {
            get { return progressValue; }
            set
            {
                // After clamping, only the strip between the old and new widths is invalidated. At
                // a width of 510 on a range of 0 to 100, going from 20 to 50 repaints x from 102
                // to 255.
                int old = progressValue;
                // Make sure that the value does not stray outside the valid range.
                if (value < minimumValue)
                {
                    progressValue = minimumValue;
                }
                else if (value > maximumValue)
                {
                    progressValue = maximumValue;
                }
                else
                {
                    progressValue = value;
                }

                Rectangle newValueRect = ClientRectangle;
                Rectangle oldValueRect = ClientRectangle;

                // Calculate the invalidated rectangle.
                newValueRect.Width = (int)(newValueRect.Width*((float)progressValue - minimumValue)/(maximumValue - minimumValue));
                oldValueRect.Width = (int)(oldValueRect.Width*((float)old - minimumValue)/(maximumValue - minimumValue));

                Rectangle invalidatedRectangle = new Rectangle();
                if (newValueRect.Width > oldValueRect.Width)
                {
                    invalidatedRectangle.X = oldValueRect.Size.Width;
                    invalidatedRectangle.Width = newValueRect.Width - oldValueRect.Width;
                }
                else
                {
                    invalidatedRectangle.X = newValueRect.Size.Width;
                    invalidatedRectangle.Width = oldValueRect.Width - newValueRect.Width;
                }
                invalidatedRectangle.Height = Height;

                // Invalidate only the changed area.
                Invalidate(invalidatedRectangle);
            }
        }

        public Color ProgressBarColor
        {
            get { return progressBarColor; }
            set
            {
                progressBarColor = value;
                Invalidate();
            }
        }

        #endregion

        #region Resource Methods

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
