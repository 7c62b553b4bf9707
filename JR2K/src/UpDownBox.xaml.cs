using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ACR.JR2K {
    /// <summary>
    /// Represents an UpDownBox control
    /// </summary>
    public partial class UpDownBox : UserControl {
        /// <summary>
        /// Constructor
        /// </summary>
        public UpDownBox() {
            InitializeComponent();
        }

        /// <summary>
        /// Dependency property for the maximum allowed value
        /// </summary>
        public static DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(Int32), typeof(UpDownBox), new PropertyMetadata(500));

        /// <summary>
        /// Dependency property for the minimum allowed value
        /// </summary>
        public static DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(Int32), typeof(UpDownBox), new PropertyMetadata(0));

        /// <summary>
        /// Dependency property for the value
        /// </summary>
        public static DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(Int32),
            typeof(UpDownBox), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(OnValueChanged),
            new CoerceValueCallback(coerceValue)));

        /// <summary>
        /// Event that is fired when the value changes
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Helper function raises the ValueChanged event
        /// </summary>
        private void OnValueChangedEvent() {
            if (ValueChanged != null) {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// MaxValue property
        /// </summary>
        public Int32 MaxValue {
            get {
                return (Int32)this.GetValue(MaxValueProperty);
            }
            set {
                this.SetValue(MaxValueProperty, value);
            }
        }

        /// <summary>
        /// MinValue property
        /// </summary>
        public Int32 MinValue {
            get {
                return (Int32)this.GetValue(MinValueProperty);
            }
            set {
                this.SetValue(MinValueProperty, value);
            }
        }

        /// <summary>
        /// Dependency property change event
        /// </summary>
        /// <param name="d">Object that was changed</param>
        /// <param name="e">Event arguments</param>
        public static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
                d.CoerceValue(MinValueProperty);
                d.CoerceValue(MaxValueProperty);
                // A value set by binding is shown too, and becomes the one the setter compares with.
                ((UpDownBox)d).txtValue = (Int32)e.NewValue;
                ((UpDownBox)d).ValueBox.Text = e.NewValue.ToString();
        }

        /// <summary>
        /// Value reformatting
        /// </summary>
        /// <param name="d">Dependency object</param>
        /// <param name="v">Value</param>
        /// <returns></returns>
        public static object coerceValue(DependencyObject d, object v) {
            var updownbox = (UpDownBox)d;
            Int32 thisVal =(Int32) v;

            // Out-of-range values are clamped with a beep. The Value setter clamps before
            // SetValue, so the beep comes only from values set on the dependency property
            // directly.
            if (thisVal < updownbox.MinValue) {
                thisVal = updownbox.MinValue;
                System.Media.SystemSounds.Beep.Play();
            }

            if (thisVal > updownbox.MaxValue) {
                thisVal = updownbox.MaxValue;
                System.Media.SystemSounds.Beep.Play();
            }

            return thisVal;
        }

        /// <summary>
        /// Temp copy of the Value, used so the WPF portion of this control doesn't cause feedback loops
        /// </summary>
        private Int32 txtValue = -1;

        /// <summary>
        /// Value property.
        /// </summary>
        public Int32 Value {
            get {
                return (Int32)this.GetValue(ValueProperty);
            }
            set {
                // Compared with the stored value. With MaxValue 500, setting 600 twice stores 500
                // and shows it both times.
                if (value != txtValue) {
                    
                    if (value > this.MaxValue) {
                        value = this.MaxValue;
                    }
                    if(value < this.MinValue) {
                        value = this.MinValue;
                    }
                    txtValue = value;
                    this.SetValue(ValueProperty, value);
                    ValueBox.Text = value.ToString();
                    // ValueChanged is raised only through this setter, not when the dependency
                    // property changes by binding.
                    OnValueChangedEvent();
                }
            }
        }

        /// <summary>
        /// Event handler for keypresses on the Textbox, only allow valid decimal numbers
        /// </summary>
        /// <param name="sender">Text box that recieved events</param>
        /// <param name="e">Event arguments</param>
        private void Value_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            Int32 tmpInt;
            // Only digit input is inserted. A minus sign fails to parse, so negative numbers
            // cannot be typed.
            if (Int32.TryParse(e.Text, out tmpInt)) {
                Int32 txtBoxCI = ValueBox.CaretIndex;
                if (ValueBox.SelectionLength > 0) {
                    // The selection is removed first so the digit replaces it.
                    ValueBox.Text = ValueBox.Text.Remove(ValueBox.SelectionStart, ValueBox.SelectionLength);
                }
                // Clamped because removing the selection can leave the old caret past the end.
                if (txtBoxCI > ValueBox.Text.Length) {
                    txtBoxCI = ValueBox.Text.Length;
                }
                String txt = "";

                if (txtBoxCI == 0) {
                    txt = e.Text + ValueBox.Text;
                } else if (txtBoxCI == ValueBox.Text.Length) {
                    txt = ValueBox.Text + e.Text;
                } else {
                    txt = ValueBox.Text.Substring(0, txtBoxCI) + e.Text + ValueBox.Text.Substring(txtBoxCI);
                }

                ValueBox.Text = txt;
                ValueBox.CaretIndex = txtBoxCI + e.Text.Length;
            }
            // Always handled, so the TextBox never inserts text itself. Value is updated only on
            // LostFocus.
            e.Handled = true;
        }

        /// <summary>
        /// Event handler for LostFocus
        /// </summary>
        /// <param name="sender">Text Box that lost focus</param>
        /// <param name="e">Event arguments</param>
        private void Value_LostFocus(object sender, RoutedEventArgs e) {
            Int32 newVal = Value;
            // Text that is empty or out of Int32 range is replaced with the current Value.
            if (Int32.TryParse(ValueBox.Text, out newVal)) {
                this.Value = newVal;
            } else {
                ValueBox.Text = this.Value.ToString();
            }
        }

        /// <summary>
        /// Event handler for KeyUp, used to capture the Up and Down keys
        /// </summary>
        /// <param name="sender">Text Box that lost focus</param>
        /// <param name="e">Event arguments</param>
        private void Value_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            switch (e.Key) {
                case System.Windows.Input.Key.Up:
                    // Steps by one. The setter clamps at MinValue and MaxValue.
                    this.Value++;
                    break;
                case System.Windows.Input.Key.Down:
                    this.Value--;
                    break;
            }
        }

        /// <summary>
        /// Event handler for the UP button
        /// </summary>
        /// <param name="sender">Button that recieved the event</param>
        /// <param name="e">Event arguments</param>
        private void btnUP_Click(object sender, RoutedEventArgs e) {
            this.Value = this.Value + 1;
        }

        /// <summary>
        /// Event handler for the DOWN button
        /// </summary>
        /// <param name="sender">Button that recieved the event</param>
        /// <param name="e">Event arguments</param>
        private void btnDOWN_Click(object sender, RoutedEventArgs e) {
            this.Value = this.Value - 1;
        }

        /// <summary>
        /// Event handler for the UserControl loading
        /// </summary>
        /// <param name="sender">UserConrol</param>
        /// <param name="e">Event arguments</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // Pushes the stored value through the setter so ValueBox shows it. This takes effect
            // only if it differs from txtValue.
            this.Value = (Int32)this.GetValue(ValueProperty);
        }

        /// <summary>
        /// Helper event to make sure the updown box shows the correct value when it is brought into view.
        /// </summary>
        /// <param name="sender">UserControl</param>
        /// <param name="e">Event args</param>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Refreshes the text when the control becomes visible or hidden.
            this.Value = (Int32)this.GetValue(ValueProperty);
        }
    }
}
