/*
 * Adds a directional pointer ("tail") to a tooltip and shifts the tooltip so that pointer lines up
 * with its placement target. Once the template is applied, the four tail parts and the body part
 * are looked up and cached. Each time the tooltip opens, the target's origin is measured in the
 * tooltip's own coordinates, and the sign of that position decides which single tail is shown. The
 * chosen tail slides along the body's edge, and the tooltip is offset by half the gap between its
 * own size and the body's size. Closing clears both offsets, so the next opening measures the
 * target from an unshifted position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// The control works without any of these parts: a missing body turns off all tail logic, and a
    /// missing pair of tails turns off the branch that needs them.
    /// </summary>
    [TemplatePart(Name = "PART_Top_Tail", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_Bottom_Tail", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_Left_Tail", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_Right_Tail", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_Body", Type = typeof(FrameworkElement))]
    public class Torritix_ToolTip : ToolTip
    {
        /// <summary>
        /// Filled by OnApplyTemplate and read by OnOpened; each stays null when the template does
        /// not provide the matching part.
        /// </summary>
        private FrameworkElement _topTail;
        private FrameworkElement _bottomTail;
        private FrameworkElement _leftTail;
        private FrameworkElement _rightTail;
        private FrameworkElement _body;
        /// <summary>
        /// The point (0,0) of the placement target, translated on each opening to find where the
        /// target sits relative to the tooltip.
        /// </summary>
        private static readonly Point __origin = new Point(0.0, 0.0);

        #region Static Members
        
        /// <summary>
        /// Registers the dependency properties and points the default style key at this type, so
        /// the theme style keyed by Torritix_ToolTip is picked up.
        /// </summary>
        static Torritix_ToolTip()
        {
            ToolTipTypeProperty = DependencyProperty.Register("ToolTipType", typeof(TorritixToolTipType), typeof(Torritix_ToolTip),
                                                               new FrameworkPropertyMetadata(TorritixToolTipType.Standard));

            TitleProperty = DependencyProperty.Register("Title", typeof(String), typeof(Torritix_ToolTip), new FrameworkPropertyMetadata(""));

            // AffectsRender makes a brush change trigger a re-render of the tooltip.
            TitleBrushProperty = DependencyProperty.Register("TitleBrush", typeof(Brush), typeof(Torritix_ToolTip),
                                                              new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(Torritix_ToolTip), new FrameworkPropertyMetadata(typeof(Torritix_ToolTip)));
        }

        #endregion Static Members

        #region Dependency Properties
        
        public static readonly DependencyProperty ToolTipTypeProperty;

        public TorritixToolTipType ToolTipType
        {
            get { return (TorritixToolTipType)GetValue(ToolTipTypeProperty); }
            set { SetValue(ToolTipTypeProperty, value); }
        }

        public static readonly DependencyProperty TitleProperty;

        public String Title
        {
            get { return (String)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty TitleBrushProperty;

        public Brush TitleBrush
        {
            get { return (Brush)GetValue(TitleBrushProperty); }
            set { SetValue(TitleBrushProperty, value); }
        }
        
        #endregion Dependency Properties

        #region Class Methods

        /// <summary>
        /// The template children must be fetched after base.OnApplyTemplate; before the template is
        /// applied, GetTemplateChild has nothing to return.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this._body = GetTemplateChild("PART_Body") as FrameworkElement;
            this._topTail = GetTemplateChild("PART_Top_Tail") as FrameworkElement;
            this._bottomTail = GetTemplateChild("PART_Bottom_Tail") as FrameworkElement;
            this._leftTail = GetTemplateChild("PART_Left_Tail") as FrameworkElement;
            this._rightTail = GetTemplateChild("PART_Right_Tail") as FrameworkElement;
        }

        /// <summary>
        /// Runs only when both a placement target and a body part exist, because the tail position
        /// and the offsets are measured against them.
        /// </summary>
        protected override void OnOpened(RoutedEventArgs e)
        {
            base.OnOpened(e);
            if (this.PlacementTarget != null && this._body != null)
            {
               
                // A negative X means the target's origin lies left of the tooltip's origin; a
                // negative Y means it lies above it.
                Point placementTargetCoordinates =  this.PlacementTarget.TranslatePoint(Torritix_ToolTip.__origin, this);
                // Half the space the tooltip takes beyond its body; for example, ActualWidth 220
                // and a body 200 wide give an xOffset of 10.
                Nullable<double> xOffset = (this.ActualWidth - this._body.ActualWidth) / 2.0;
                Nullable<double> yOffset = (this.ActualHeight - this._body.ActualHeight) / 2.0;
                // Left and Right placements use the side tails, which move vertically; every other
                // placement falls through to the top and bottom tails.
                if(this.Placement==PlacementMode.Left || this.Placement == PlacementMode.Right)
                {
                    // When either side tail is missing, the code skips this branch and uses the
                    // top/bottom tail logic instead.
                    if(this._leftTail!=null && this._rightTail!=null)
                    {
                        // The target lies left of the tooltip, so the left tail is the one shown.
                        if (placementTargetCoordinates.X < 0.0)
                        {
                            this._topTail.Visibility = this._bottomTail.Visibility = this._rightTail.Visibility = System.Windows.Visibility.Hidden;
                            this._leftTail.Visibility = System.Windows.Visibility.Visible;
                            // Keeps the tail inside the body. With a body 100 high, a tail 12 high
                            // and target Y 95, 95+12 exceeds 100, so the tail goes to 88.
                            Double pointerTopLevel = placementTargetCoordinates.Y + this._leftTail.ActualHeight > this._body.ActualHeight ? this._body.ActualHeight - this._leftTail.ActualHeight : placementTargetCoordinates.Y;
                            // A target above the tooltip gives a negative Y; the tail is then
                            // clamped to the top edge of the body.
                            if (pointerTopLevel < 0.0)
                            {
                                pointerTopLevel = 0.0;
                            }
                            this._leftTail.RenderTransform = new TranslateTransform(0.0, pointerTopLevel);
                        }
                        else
                        {
                            this._topTail.Visibility = this._bottomTail.Visibility = this._leftTail.Visibility = System.Windows.Visibility.Hidden;
                            this._rightTail.Visibility = System.Windows.Visibility.Visible;
                            double pointerTopLevel = placementTargetCoordinates.Y + this._rightTail.ActualHeight > this._body.ActualHeight ? this._body.ActualHeight - this._rightTail.ActualHeight : placementTargetCoordinates.Y;
                            if (pointerTopLevel < 0.0)
                            {
                                pointerTopLevel = 0.0;
                            }
                            this._rightTail.RenderTransform = new TranslateTransform(0.0, pointerTopLevel);
                        }
                        // Shifts the tooltip by half the size gap toward the target: down when the
                        // target is below the tooltip's origin, up otherwise.
                        if (placementTargetCoordinates.Y > 0.0)
                        {
                            this.VerticalOffset = yOffset.Value;
                        }
                        else
                        {
                            this.VerticalOffset = -yOffset.Value;
                        }
                        // Returns early so the top/bottom logic below does not overwrite the side
                        // tail that was just set.
                        return;
                    }                    
                }
                // Reached for vertical placements, and for Left/Right placements that lack a side
                // tail.
                if(this._topTail!=null && this._bottomTail!=null)
                {
                    // The target lies above the tooltip, so the top tail is shown; otherwise the
                    // bottom tail is shown.
                    if (placementTargetCoordinates.Y < 0.0)
                    {
                        this._bottomTail.Visibility = this._leftTail.Visibility = this._rightTail.Visibility = System.Windows.Visibility.Hidden;
                        this._topTail.Visibility = System.Windows.Visibility.Visible;
                        // Same clamping as the side tails, applied horizontally: body width 200,
                        // tail width 16 and target X 190 put the tail at 184.
                        Double pointerLeftLevel = placementTargetCoordinates.X + this._topTail.ActualWidth > this._body.ActualWidth ? this._body.ActualWidth - this._topTail.ActualWidth : placementTargetCoordinates.X;
                        if(pointerLeftLevel<0.0)
                        {
                            pointerLeftLevel = 0.0;
                        }
                        this._topTail.RenderTransform = new TranslateTransform(pointerLeftLevel, 0.0);
                    }
                    else
                    {
                        this._topTail.Visibility = this._leftTail.Visibility = this._rightTail.Visibility = System.Windows.Visibility.Hidden;
                        this._bottomTail.Visibility = System.Windows.Visibility.Visible;
                        Double pointerLeftLevel = placementTargetCoordinates.X + this._bottomTail.ActualWidth > this._body.ActualWidth ? this._body.ActualWidth - this._bottomTail.ActualWidth : placementTargetCoordinates.X;
                        if (pointerLeftLevel < 0.0)
                        {
                            pointerLeftLevel = 0.0;
                        }
                        this._bottomTail.RenderTransform = new TranslateTransform(pointerLeftLevel, 0.0);
                    }
                    // The horizontal counterpart of the vertical shift: right by xOffset when the
                    // target's X is positive, left otherwise.
                    if (placementTargetCoordinates.X > 0.0)
                    {
                        this.HorizontalOffset  = xOffset.Value;
                    }
                    else
                    {
                        this.HorizontalOffset = -xOffset.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the offsets so that the next OnOpened translates the target's position against
        /// the base placement, not the shifted one.
        /// </summary>
        protected override void OnClosed(RoutedEventArgs e)
        {
            base.OnClosed(e);
            this.HorizontalOffset = 0.0;
            this.VerticalOffset = 0.0;
        } 
        #endregion Class Methods
    }
}
