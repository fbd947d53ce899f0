/*
 * State of a night run: still in progress, won or lost.
 */
namespace ElraNix.Core {
    public enum NightOutcome{Playing,Won,Lost}
}
