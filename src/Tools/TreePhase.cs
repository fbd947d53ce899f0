/*
 * Tree lifecycle: standing, falling, stump, then regrowing.
 */
namespace ElraNix.Tools {
    public enum TreePhase{Standing,Falling,Stump,Regrowing}
}
