/*
 * Kinds of icon the camp interface can display.
 */
namespace ElraNix.UI {
    public enum CampIconKind{Flame,Sunrise,Moon,Check,Warning,Axe,Logs,EmptySlot,Paper,WetLogs}
}
