/*
 * Burn lifecycle of a fuel item and the three fuel types.
 */
namespace ElraNix.Fuel {
    public enum FuelBurnState{Ready,WaitingForHeat,Drying,Burning,Held,Consumed}
    public enum FuelKind{Paper,DryLog,WetLog}
}
