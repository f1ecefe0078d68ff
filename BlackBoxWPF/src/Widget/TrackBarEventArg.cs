using System;

namespace BlackBoxWPF.Widget {
    /// <summary>
    /// Carries the slider's position, as a zero-based node index, with a track bar event.
    /// </summary>
    public class TrackBarEventArg : EventArgs {
        public TrackBarEventArg ( int position ) {
            Position = position;
        }

        public int Position { get; }
    }
}
