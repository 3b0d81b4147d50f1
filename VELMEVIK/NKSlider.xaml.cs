/*
 * Slider with the R3 font that ignores keyboard input by marking previewed key events handled, and
 * reports thumb drags through public delegate fields and an isDragging flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace VELMEVIK
{
    public delegate void ThumbDragCompletedHandler(NKSlider sender, DragCompletedEventArgs e);
    public delegate void ThumbDragStartedHandler(NKSlider sender, DragStartedEventArgs e);

    public class NKSlider : Slider
    {
        public ThumbDragCompletedHandler thumbDragCompleted = null;
        public ThumbDragStartedHandler thumbDragstarted = null;

        public bool isDragging = false;

        public NKSlider()
        {
            SelviRen.LibUtil.InitControlFontR3(this);

            PreviewKeyDown += Contorl_PreviewKeyDownUp;
            PreviewKeyUp += Contorl_PreviewKeyDownUp;
        }

        private void Contorl_PreviewKeyDownUp(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Both callbacks run after the base Slider handling. isDragging becomes true before
        /// thumbDragstarted runs and is cleared only after thumbDragCompleted returns, so the
        /// completed handler still sees it true.
        /// </summary>
        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);
            isDragging = true;

            if (thumbDragstarted != null)
            {
                thumbDragstarted.Invoke(this, e);
            }
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);

            if (thumbDragCompleted != null)
            {
                thumbDragCompleted.Invoke(this, e);
            }
            
            isDragging = false;
        }
    }
}
