/*
 * Loads a v107 log named on the command line or picked in a dialog, lists its flights and replays
 * the selected flight one path node at a time. Selecting a flight resets the map, reports, chart
 * and play bar, then shows node 0. The play bar buttons, its track bar and a 200 ms timer all move
 * through the path by calling ShowNode. ShowNode is the only writer of the shared index field and
 * keeps every view on the same node.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using BlackBoxWPF.Widget;
using Microsoft.Win32;
using SuperXBlackBox.Lib.v107;

namespace BlackBoxWPF
{
    /// <summary>
    /// Opens a v107 log, lists its flights and plays the selected one on the map, chart and
    /// reports.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each tick advances exactly one path node, so playback runs at five nodes per second
        /// whatever the nodes' own timestamps are.
        /// </summary>
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
        private Flight flight;
        /// <summary>
        /// Node currently shown; Next, Prev and the timer all step from it.
        /// </summary>
        private int index;

        public MainWindow()
        {
            InitializeComponent();
            timer.Tick += timer_Tick;
            playBar.Play += (sender, e) => OnControl(Control.Play);
            playBar.Stop += (sender, e) => OnControl(Control.Stop);
            playBar.Next += (sender, e) => OnControl(Control.Next);
            playBar.Prev += (sender, e) => OnControl(Control.Prev);
            playBar.TrackBarChanged += (sender, e) => ShowNode(e.Position);
        }

        /// <summary>
        /// Runs once every control is loaded, since the map view only gets its map on Loaded.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            string[] args = Environment.GetCommandLineArgs();
            // The first argument is the program path, so a file given on the command line is
            // args[1].
            string file = args.Length > 1 ? args[1] : null;
            if (file == null)
            {
                OpenFileDialog dialog = new OpenFileDialog();
                if (dialog.ShowDialog(this) != true)
                {
                    // Cancelling the dialog closes the window, since there is no log to show.
                    Close();
                    return;
                }
                file = dialog.FileName;
            }

            BlackBox blackBox = new BlackBox();
            blackBox.LoadFile(file, false);
            Title = file;
            lbFlights.ItemsSource = blackBox.GetFlights();
            // Selecting the first flight raises SelectionChanged, which builds all the views.
            lbFlights.SelectedIndex = 0;
        }

        private void lbFlights_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            flight = lbFlights.SelectedItem as Flight;
            if (flight == null)
            {
                return;
            }
            // Stops playback of the previous flight before the views are rebuilt for the new one.
            timer.Stop();

            mapView.setup(flight);
            powerReport.Update(flight);
            flightReport.Update(flight);

            // BBChart can't remove a line, so each flight gets a new chart.
            BBChart chart = new BBChart();
            chart.SetTitle(flight.ToString());
            chart.SetAxis("Time (s)", "Height (m)");
            chart.AddLine("Height", Colors.Blue, flight.Path, node => node.Seconds, node => node.GPS_Height);
            chartHost.Content = chart;

            // The track range equals the node count, so every track position is a valid index into
            // Path; ShowNode(0) then rewinds the shared index.
            playBar.SetTrackRange(flight.Path.Count);
            playBar.TotalTime = flight.FlightTime;
            ShowNode(0);
        }

        private void OnControl(Control control)
        {
            if (flight == null)
            {
                return;
            }
            switch (control)
            {
                case Control.Play:
                    timer.Start();
                    break;
                case Control.Stop:
                    timer.Stop();
                    break;
                case Control.Next:
                    // Clamped to the last node: with 100 nodes, Next at index 99 shows 99 again.
                    ShowNode(Math.Min(index + 1, flight.Path.Count - 1));
                    break;
                case Control.Prev:
                    ShowNode(Math.Max(index - 1, 0));
                    break;
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // At the last node the timer stops itself, so pressing Play at the end stops again on
            // the first tick.
            if (index >= flight.Path.Count - 1)
            {
                timer.Stop();
                return;
            }
            ShowNode(index + 1);
        }

        private void ShowNode(int i)
        {
            index = i;
            Flight.PathNode node = flight.Path[i];
            mapView.Update(node);
            mapView.UpdateTrack(i);
            positionInfo.Update(node);
            playBar.CurrentTime = node.TimeSpan;
        }
    }
}
