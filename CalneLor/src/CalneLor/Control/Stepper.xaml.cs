using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalneLor.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Stepper : ContentView
    {
        /// <summary>
        /// Bindable int named Text; defaults to 1 and binds two-way, so a bound quantity starts at
        /// 1 and flows back to its source.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text",
       typeof(int), typeof(Stepper), 1, BindingMode.TwoWay);
        public int Text
        {
            get { return (int)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
            }
        }
        public Stepper()
        {
            InitializeComponent();
            // Label text is bound to this control's own Text property, so the label refreshes
            // whenever Text changes.
            this.lblQty.SetBinding(Label.TextProperty, new Binding("Text", mode: BindingMode.TwoWay, source: this));
        }


        /// <summary>
        /// Text that is not a whole number (empty, a lone minus sign, a decimal point or one too
        /// large for an int) leaves Text unchanged.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (int.TryParse(e.NewTextValue, out int qty))
            {
                Text = qty;
            }
        }

        private void MinusBtn_Clicked(object sender, EventArgs e)
        {
            // Quantity never drops below 1 through the minus button; at 1 the click does nothing.
            if (Text > 1)
            {
                Text--;
            }
        }

        private void PlusBtn_Clicked(object sender, EventArgs e)
        {
            // No upper bound; repeated clicks past int.MaxValue wrap to negative.
            Text++;
        }
    }
}
