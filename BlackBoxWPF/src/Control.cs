/*
 * Enumerates four control values: Play, Stop, Next and Prev.
 */
namespace BlackBoxWPF {
    public enum Control {
        Play,
        Stop,
        Next,
        Prev
    }
}
