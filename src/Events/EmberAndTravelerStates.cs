/*
 * Phases of an ember's flight and states of a traveler quest.
 */
namespace ElraNix.Events {
    public enum EmberPhase{Inactive,Flying,Resting,Held,Returning}
    public enum TravelerQuestState{Waiting,Active,Completed,Expired,Interrupted}
}
