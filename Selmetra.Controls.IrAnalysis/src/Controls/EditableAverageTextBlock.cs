/*
 * A templated control that shows an average value and lets the user double-click to type a new
 * one, which shifts a LowRange–HighRange band so its midpoint lands on the typed value.
 * OnApplyTemplate resets Average to the band midpoint and wires handlers onto the template's edit
 * box. A double-click swaps the display text for the edit box. Losing focus, losing keyboard
 * focus, the Return key or a focusable change then calls ChangeValue, which swaps back and applies
 * the typed value if it parses and lies strictly between MinRange and MaxRange.
 */
namespace Selmetra.Controls.IrAnalysis.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class EditableAverageTextBlock : Control
    {

        #region Template Names

        /// <summary>
        /// Template part looked up by name; its first child must be the display TextBlock and its
        /// second the edit TextBox.
        /// </summary>
        private const string GRID_NAME = "PART_GridContainer";

        private const string TEXTBLOCK_DISPLAYTEXT_NAME = "PART_TbDisplayText";

        private const string TEXTBOX_EDITTEXT_NAME = "PART_TbEditText";

        #endregion

        #region Instance Variables

        private Grid m_GridContainer;

        private TextBlock m_TextBlockDisplayText;

        private TextBox m_TextBoxEditText;

        private static Point _startPoint;

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Centre value shown by the control; ChangeValue uses it as the reference point when
        /// computing how far to shift the band.
        /// </summary>
        public static readonly DependencyProperty AverageProperty
            = DependencyProperty.Register("Average",
                                           typeof(double),
                                           typeof(EditableAverageTextBlock),
                                           new UIPropertyMetadata(null));

        public double Average
        {
            get
            {
                return (double)GetValue(AverageProperty);
            }
            set
            {
                SetValue(AverageProperty, value);
            }
        }

        /// <summary>
        /// Lower edge of the band; ChangeValue shifts it together with HighRange, so an edit never
        /// changes the band width.
        /// </summary>
        public static readonly DependencyProperty LowRangeProperty
         = DependencyProperty.Register("LowRange",
                                        typeof(double),
                                        typeof(EditableAverageTextBlock),
                                        new UIPropertyMetadata(null));

        public double LowRange
        {
            get
            {
                return (double)GetValue(LowRangeProperty);
            }
            set
            {
                SetValue(LowRangeProperty, value);
            }
        }

        public static readonly DependencyProperty HighRangeProperty
            = DependencyProperty.Register("HighRange",
                                           typeof(double),
                                           typeof(EditableAverageTextBlock),
                                           new UIPropertyMetadata(null));

        public double HighRange
        {
            get
            {
                return (double)GetValue(HighRangeProperty);
            }
            set
            {
                SetValue(HighRangeProperty, value);
            }
        }

        /// <summary>
        /// Exclusive upper limit for a typed value: a value equal to MaxRange is rejected.
        /// </summary>
        public static readonly DependencyProperty MaxRangeProperty
            = DependencyProperty.Register("MaxRange",
                                           typeof(double),
                                           typeof(EditableAverageTextBlock),
                                           new UIPropertyMetadata(null));

        public double MaxRange
        {
            get
            {
                return (double)GetValue(MaxRangeProperty);
            }
            set
            {
                SetValue(MaxRangeProperty, value);
            }
        }

        /// <summary>
        /// Exclusive lower limit, checked against the typed value only, not against the shifted
        /// band edges.
        /// </summary>
        public static readonly DependencyProperty MinRangeProperty
            = DependencyProperty.Register("MinRange",
                                           typeof(double),
                                           typeof(EditableAverageTextBlock),
                                           new UIPropertyMetadata(null));

        public double MinRange
        {
            get
            {
                return (double)GetValue(MinRangeProperty);
            }
            set
            {
                SetValue(MinRangeProperty, value);
            }
        }

        #endregion

        #region Ctors

        static EditableAverageTextBlock()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditableAverageTextBlock), new FrameworkPropertyMetadata(typeof(EditableAverageTextBlock)));
        }

        #endregion

        #region Instance Methods
        
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Resets Average to the band midpoint each time the template is applied, replacing any
            // value set earlier; e.g. LowRange 20 and HighRange 30 give 25.
            Average = (HighRange + LowRange) / 2;
            m_GridContainer = base.Template.FindName(GRID_NAME, this) as Grid;
            if (m_GridContainer != null)
            {
                // Children are taken by position, not by name; if the second child is not a
                // TextBox the cast yields null and the handler wiring below throws.
                m_TextBlockDisplayText = m_GridContainer.Children[0] as TextBlock;
                m_TextBoxEditText = m_GridContainer.Children[1] as TextBox;
                // Four events all lead to ChangeValue, so one edit can be applied more than once;
                // when Average was the band midpoint, a repeat call sees the typed text equal to
                // Average and shifts by zero.
                m_TextBoxEditText.LostFocus += new RoutedEventHandler(OnTextBoxLostFocus);
                m_TextBoxEditText.LostKeyboardFocus += m_TextBoxEditText_LostKeyboardFocus;
                m_TextBoxEditText.KeyUp += m_TextBoxEditText_KeyUp;
                m_TextBoxEditText.FocusableChanged += m_TextBoxEditText_FocusableChanged;
            }
        }

        void m_TextBoxEditText_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ChangeValue();
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            Average = Convert.ToDouble(m_TextBlockDisplayText.Text);
            m_TextBlockDisplayText.Visibility = Visibility.Hidden;
            m_TextBoxEditText.Visibility = Visibility.Visible;          
        }

        private void ChangeValue()
        {
            // The view returns to display mode before validation, so rejected input just leaves
            // the old values in place.
            m_TextBlockDisplayText.Visibility = Visibility.Visible;
            m_TextBoxEditText.Visibility = Visibility.Hidden;

            double TypedValue;
            // Both limits are strict, and unparsable text is ignored without any feedback.
            if(double.TryParse(m_TextBoxEditText.Text, out TypedValue) &&
                TypedValue < this.MaxRange && TypedValue > this.MinRange)
            {
                var currentValue = this.Average;
                // Delta is measured from the current Average, not from the midpoint; e.g. band
                // 20–30, Average 25, typed 27 gives Delta 2, band 22–32 and Average 27.
                var Delta = Convert.ToDouble(m_TextBoxEditText.Text) - currentValue;
                this.LowRange = this.LowRange + Delta;
                this.HighRange = this.HighRange + Delta;
                this.Average = (this.HighRange + this.LowRange) / 2;
            }
        }
        
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
           ChangeValue();
        }

        void m_TextBoxEditText_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ChangeValue();
        }

        void m_TextBoxEditText_KeyUp(object sender, KeyEventArgs e)
        {
            // Only the Return key commits; other keys leave the edit box open.
            if(e.Key != Key.Return)
            {
                return;
            }

            ChangeValue();
        }       

        #endregion    
    }
}
