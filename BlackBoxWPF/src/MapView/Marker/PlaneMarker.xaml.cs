/*
 * Shows a map marker whose icon rotates to match the Heading dependency property and raises
 * OnClicked on a left click of the icon. A static change callback copies each new Heading into the
 * angle of the icon's rotate transform.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BlackBoxWPF.MapView.Marker
{
    /// <summary>
    /// Interaction logic for PlaneMarker.xaml
    /// </summary>
    public partial class PlaneMarker : MapMarker
    {
        public static readonly DependencyProperty HeadingProperty = DependencyProperty.Register("Heading", typeof (double), typeof (PlaneMarker), new PropertyMetadata(0.0, OnHeadingPropertyChanged));
        public event EventHandler OnClicked;

        public PlaneMarker()
        {
            InitializeComponent();
            this.UI_Icon.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        public PlaneMarker(IMapLayer layer)
            : this()
        {
            _layer = layer;
            // Runs after the chained constructor has loaded the XAML, so sizes set there are
            // already applied; an unset Width or Height is NaN.
            _center = new Point(this.Width / 2, this.Height / 2);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (OnClicked != null)
                OnClicked.Invoke(this, new EventArgs());
        }
        public double Heading
        {
            get { return (double)GetValue(HeadingProperty); }
            set { this.SetValue(HeadingProperty, value); }
        }
        static void OnHeadingPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            if (source != null && source is PlaneMarker)
            {
                var val = (double)e.NewValue;
                // With any other transform type the stored heading is kept but not drawn.
                if ((source as PlaneMarker).UI_Icon.RenderTransform is RotateTransform)
                {
                    (((source as PlaneMarker).UI_Icon.RenderTransform as RotateTransform)).Angle = val;
                }
            }
        }
    }
}
