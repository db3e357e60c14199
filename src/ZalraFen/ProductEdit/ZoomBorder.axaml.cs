/*
 * Lets the user zoom and pan a picture inside a border by driving a scale and a translate
 * transform on its Child, then stores the result on the item being edited. OnInitialized must
 * install the transform group before any other member runs, since every helper casts
 * RenderTransform to a TransformGroup. Wheel zoom and drag panning both clamp the translation so
 * the scaled child keeps covering the border. When a drag ends, or 400 ms after the last wheel
 * event, the translation is stored as a fraction of the child's size, with ScaleY as the zoom.
 * These go to the list chosen by currentLeftMenu at CurrentIndex, and then the editor is redrawn
 * and saved.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using ZalraFen.ProductEdit;
using System;
using System.Linq;

namespace ZalraFen.ProductEdit
{

    public class ZoomBorder : Border
    {
        /// <summary>
        /// start is the pointer position in this border at press time; origin is the translation at
        /// that moment. Dragging measures against both.
        /// </summary>
        private Point origin, start;
        /// <summary>
        /// Debounces wheel zooming: each wheel event restarts it, so it ticks only once the wheel
        /// has been still for the interval.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Throws if RenderTransform is not a TransformGroup holding a TranslateTransform, so it
        /// needs OnInitialized to have run.
        /// </summary>
        public TranslateTransform GetTranslateTransform(Control element)
        {
            return (TranslateTransform)((TransformGroup)element.RenderTransform)
              .Children.First(tr => tr is TranslateTransform);
        }

        public ScaleTransform GetScaleTransform(Control element)
        {
            return (ScaleTransform)((TransformGroup)element.RenderTransform)
              .Children.First(tr => tr is ScaleTransform);
        }

        /// <summary>
        /// True from the first wheel event until the timer ticks; while set, presses are ignored
        /// and wheel events change the zoom.
        /// </summary>
        bool zooming;
        public ZoomBorder()
        {
            this.timer = new Avalonia.Threading.DispatcherTimer();
            timer.Tick += timer_Tick;
            timer.Interval = TimeSpan.FromMilliseconds(400);
        }

        protected override void OnInitialized()
        {
            // Scale comes before translate in the group, so the translation is applied in unscaled
            // pixels; the zoom maths below relies on this order.
            TransformGroup transformGroup = new TransformGroup();
            ScaleTransform st = new ScaleTransform();
            transformGroup.Children.Add(st);

            TranslateTransform tt = new TranslateTransform();
            transformGroup.Children.Add(tt);

            Child.RenderTransform = transformGroup;
            // Origin at the top-left corner means scaling grows the child right and down, with
            // translation alone moving it back.
            Child.RenderTransformOrigin = new RelativePoint(new Point(0, 0), RelativeUnit.Relative);
        }
        protected override void OnLoaded(RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Returns the view to scale 1 and no offset; nothing is stored or saved here.
        /// </summary>
        public void Reset()
        {
            // reset zoom
            if (Child != null)
            {
                var st = GetScaleTransform(Child);
                st.ScaleX = 1.0;
                st.ScaleY = 1.0;

                var tt = GetTranslateTransform(Child);
                tt.X = 0.0;
                tt.Y = 0.0;
            }
        }

        private async void timer_Tick(object? sender, EventArgs e)
        {
            var senderTimer = sender as DispatcherTimer;
            // Stopping makes this tick run once per burst of wheel events.
            senderTimer.Stop();
            zooming = false;
            var st = GetScaleTransform(Child);
            var tt = GetTranslateTransform(Child);

            if (Variables.ProductEdit.currentLeftMenu == "LeftMenuCanvases")
            {
                // A translation is stored as a positive fraction of the child's size, for example
                // tt.X = -50 on a 200-wide child gives 0.25.
                Variables.CanvasList[Variables.ProductEdit.CurrentIndex].OffsetX = Math.Abs(tt.X / Child.Bounds.Width);
                Variables.CanvasList[Variables.ProductEdit.CurrentIndex].OffsetY = Math.Abs(tt.Y / Child.Bounds.Height);
                // Only ScaleY is stored; both axes always change together here, so it equals
                // ScaleX.
                Variables.CanvasList[Variables.ProductEdit.CurrentIndex].Zoom = st.ScaleY;
                await Variables.ProductEdit.setupCanvas(false);
            }
            else if (Variables.ProductEdit.currentLeftMenu == "LeftMenuFrames")
            {
                Variables.FrameList[Variables.ProductEdit.CurrentIndex].OffsetX = Math.Abs(tt.X / Child.Bounds.Width);
                Variables.FrameList[Variables.ProductEdit.CurrentIndex].OffsetY = Math.Abs(tt.Y / Child.Bounds.Height);
                Variables.FrameList[Variables.ProductEdit.CurrentIndex].Zoom = st.ScaleY;
                await Variables.ProductEdit.setupFrame(false);
            }
            else if (Variables.ProductEdit.currentLeftMenu == "LeftMenuGlassless")
            {
                Variables.GlasslessList[Variables.ProductEdit.CurrentIndex].OffsetX = Math.Abs(tt.X / Child.Bounds.Width);
                Variables.GlasslessList[Variables.ProductEdit.CurrentIndex].OffsetY = Math.Abs(tt.Y / Child.Bounds.Height);
                Variables.GlasslessList[Variables.ProductEdit.CurrentIndex].Zoom = st.ScaleY;
                await Variables.ProductEdit.setupFrame(false);
            }
            else if (Variables.ProductEdit.currentLeftMenu == "LeftMenuMultis")
            {
                foreach (PPMultiOpening opening in Variables.MultiList[Variables.ProductEdit.CurrentIndex].Openings)
                {
                    // The border's Tag is compared as text with each opening's Key; only the first
                    // match is updated.
                    if (opening.Key.ToString() == this.Tag.ToString())
                    {
                        opening.OffsetX = Math.Abs(tt.X / Child.Bounds.Width);
                        opening.OffsetY = Math.Abs(tt.Y / Child.Bounds.Height);
                        opening.Zoom = st.ScaleY;
                        break;
                    }
                }
                await Variables.ProductEdit.setupMulti(false);
            }
            // Reached for every menu value, even one that matches no branch above.
            Variables.ProductEdit.SaveChanges();
        }

        protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
        {
            // The first wheel event only enters zoom mode and starts the timer; its scroll amount
            // is not applied.
            if (zooming == false)
            {
                SetupImage();
                Child.IsVisible = true;
                zooming = true;
                timer.Stop();
                timer.Start();
            }
            else
            {
                timer.Stop();
                timer.Start();
                Child.IsVisible = true;
                var st = GetScaleTransform(Child);
                var tt = GetTranslateTransform(Child);

                // Each event changes the scale by a fixed 0.01, whatever the size of the wheel
                // delta.
                double zoomScale = ((e.Delta.Y > 0) ? 0.01 : -0.01);
                // Zooming out stops once either scale is at or below 1, so the picture never gets
                // smaller than the border fill.
                if (!(e.Delta.Y > 0) && (st.ScaleX <= 1 || st.ScaleY <= 1))
                    return;

                // The pointer in the child's own coordinates; multiplying by the scale and adding
                // the translation gives the same point in this border.
                var relative = e.GetPosition(Child);

                double absoluteX = relative.X * st.ScaleX + tt.X;
                double absoluteY = relative.Y * st.ScaleY + tt.Y;

                st.ScaleX += zoomScale;
                st.ScaleY += zoomScale;

                // A step that would reach 3 is undone, so the scale stays below 3.
                if (st.ScaleX >= 3 || st.ScaleY >= 3)
                {
                    st.ScaleX -= zoomScale;
                    st.ScaleY -= zoomScale;
                }

                // Chooses the translation that keeps the point under the pointer fixed: relative.X
                // 100, scale 1 to 1.01, tt.X 0 gives absoluteX 100 and ntX 100 - 101 = -1.
                double ntX = absoluteX - relative.X * st.ScaleX;

                // ntX is clamped to at most 0 and at most the child-minus-border width difference,
                // so the child's left edge is not pulled in from the border's left.
                double maxTX = Child.Bounds.Width - this.Bounds.Width;

                if (ntX > maxTX)
                {
                    ntX = maxTX;
                }
                if (ntX > 0)
                {
                    ntX = 0;
                }

                // The lower limit is how far the scaled child exceeds the border: child and border
                // 200 wide at scale 1.5 give maxTX 0 and panLimitX 100, so ntX stays between -100
                // and 0.
                double panLimitX = Child.Bounds.Width * st.ScaleX - Child.Bounds.Width;
                panLimitX += maxTX;
                if (Math.Abs(ntX) > panLimitX)
                {
                    ntX = -panLimitX;
                }

                double ntY = absoluteY - relative.Y * st.ScaleY;
                double maxTY = Child.Bounds.Height - this.Bounds.Height;

                if (ntY > maxTY)
                {
                    ntY = maxTY;
                }
                if (ntY > 0)
                {
                    ntY = 0;
                }

                double panLimitY = Child.Bounds.Height * st.ScaleY - Child.Bounds.Height;
                panLimitY += maxTY;
                if (Math.Abs(ntY) > panLimitY)
                {
                    ntY = -panLimitY;
                }


                tt.X = ntX;
                tt.Y = ntY;
            }
        }

        /// <summary>
        /// Set on an accepted press and cleared on release; while true, pointer moves pan the
        /// child.
        /// </summary>
        public bool mouseCaptured;
        DateTime dtOfClick;
        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            // Presses are ignored while the eye dropper is on or a wheel zoom is pending.
            if (Variables.ProductEdit.eyeDropperOn)
            {
                return;
            }

            if (zooming)
                return;

            var tt = GetTranslateTransform(Child);
            dtOfClick = DateTime.UtcNow;
            var st = GetScaleTransform(Child);

            SetupImage();
            Variables.ProductEdit.OverlayImage.IsVisible = true;

            // Saves the press point and current translation that OnPointerMoved pans from.
            start = e.GetPosition(this);
            origin = new Point(tt.X, tt.Y);
            mouseCaptured = true;
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            if (mouseCaptured == false)
                return;

                mouseCaptured = false;

            double totalMilliseconds = (DateTime.UtcNow - dtOfClick).TotalMilliseconds;

            // A release under 100 ms at the exact press position counts as a click and opens the
            // file dialog for this border. The offsets below are still stored afterwards.
            if (totalMilliseconds < 100 && start == e.GetPosition(this))
            {
                Variables.ProductEdit.fileDialog(e.GetPosition(Variables.ProductEdit.editGrid), this);
            }

            var tt = GetTranslateTransform(Child);
            var st = GetScaleTransform(Child);

            if (Variables.ProductEdit.currentLeftMenu == "LeftMenuCanvases")
            {
                Variables.CanvasList[Variables.ProductEdit.CurrentIndex].OffsetX = Math.Abs(tt.X / Child.Bounds.Width);
                Variables.CanvasList[Variables.ProductEdit.CurrentIndex].OffsetY = Math.Abs(tt.Y / Child.Bounds.Height);
                Variables.CanvasList[Variables.ProductEdit.CurrentIndex].Zoom = st.ScaleY;
                // Called without await, so SaveChanges below does not wait for this call to
                // complete.
                Variables.ProductEdit.setupCanvas(false);
            }
            else if (Variables.ProductEdit.currentLeftMenu == "LeftMenuFrames")
            {
                Variables.FrameList[Variables.ProductEdit.CurrentIndex].OffsetX = Math.Abs(tt.X / Child.Bounds.Width);
                Variables.FrameList[Variables.ProductEdit.CurrentIndex].OffsetY = Math.Abs(tt.Y / Child.Bounds.Height);
                Variables.FrameList[Variables.ProductEdit.CurrentIndex].Zoom = st.ScaleY;
                Variables.ProductEdit.setupFrame(false);
            }
            else if (Variables.ProductEdit.currentLeftMenu == "LeftMenuGlassless")
            {
                Variables.GlasslessList[Variables.ProductEdit.CurrentIndex].OffsetX = Math.Abs(tt.X / Child.Bounds.Width);
                Variables.GlasslessList[Variables.ProductEdit.CurrentIndex].OffsetY = Math.Abs(tt.Y / Child.Bounds.Height);
                Variables.GlasslessList[Variables.ProductEdit.CurrentIndex].Zoom = st.ScaleY;
                Variables.ProductEdit.setupFrame(false);
            }
            else if (Variables.ProductEdit.currentLeftMenu == "LeftMenuMultis")
            {
                foreach (PPMultiOpening opening in Variables.MultiList[Variables.ProductEdit.CurrentIndex].Openings)
                {
                    if (opening.Key.ToString() == this.Tag.ToString())
                    {
                        opening.OffsetX = Math.Abs(tt.X / Child.Bounds.Width);
                        opening.OffsetY = Math.Abs(tt.Y / Child.Bounds.Height);
                        opening.Zoom = st.ScaleY;
                        break;
                    }
                }
                Variables.ProductEdit.setupMulti(false);
            }
            Variables.ProductEdit.SaveChanges();
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {

            if (mouseCaptured == true)
            {
                var tt = GetTranslateTransform(Child);
                // dragDelta is how far the pointer moved from the press point. Subtracting it makes the
                // picture follow the pointer.
                Vector dragDelta = start - e.GetPosition(this);
                var st = GetScaleTransform(Child);

                // The new translation is the press-time translation moved by the drag distance,
                // then clamped with the same limits as wheel zoom.
                double ntX = origin.X - dragDelta.X;

                double maxTX = Child.Bounds.Width - this.Bounds.Width;

                if (ntX > maxTX)
                {
                    ntX = maxTX;
                }
                if (ntX > 0)
                {
                    ntX = 0;
                }

                double panLimitX = Child.Bounds.Width * st.ScaleX - Child.Bounds.Width;
                panLimitX += maxTX;
                if (Math.Abs(ntX) > panLimitX)
                {
                    ntX = -panLimitX;
                }


                double ntY = origin.Y - dragDelta.Y;
                double maxTY = Child.Bounds.Height - this.Bounds.Height;

                if (ntY > maxTY)
                {
                    ntY = maxTY;
                }
                if (ntY > 0)
                {
                    ntY = 0;
                }

                double panLimitY = Child.Bounds.Height * st.ScaleY - Child.Bounds.Height;
                panLimitY += maxTY;
                if (Math.Abs(ntY) > panLimitY)
                {
                    ntY = -panLimitY;
                }

                tt.X = ntX;
                tt.Y = ntY;
            }
        }

        private void SetupImage()
        {
            var tt = GetTranslateTransform(Child);
            var st = GetScaleTransform(Child);
        }
    }
}
