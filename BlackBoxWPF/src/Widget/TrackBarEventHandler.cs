/*
 * Declares the handler signature for track bar events, taking a sender and a TrackBarEventArg.
 */
namespace BlackBoxWPF.Widget {
    public delegate void TrackBarEventHandler ( object sender, TrackBarEventArg e );
}
