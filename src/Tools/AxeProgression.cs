/*
 * Tracks a two-step axe upgrade kept in PlayerPrefs and pushes the resulting hits-per-tree count
 * to every assigned tree. The flags are read in Awake, and Update reapplies them whenever the
 * shown count changes, for example when training mode turns on or off. A successful unlock also
 * opens a six-second notice window on the run clock, which a fire restart clears.
 */
using ElraNix.Core;
using ElraNix.Fire;
using UnityEngine;

namespace ElraNix.Tools
{
    [DefaultExecutionOrder(-80)]
    public sealed class AxeProgression : MonoBehaviour
    {
        public const string TreeKey="ElraNix.Axe.TreeUpgrade";
        public const string EmberKey="ElraNix.Axe.EmberUpgrade";
        public FireController fire;public NightRunController run;public ChoppableTree[] trees;
        private bool treeUpgrade,emberUpgrade;private int appliedHits;private float noticeUntil;

        /// <summary>
        /// Only the tree upgrade raises the level to 2, and the ember upgrade adds level 3 on top
        /// of it.
        /// </summary>
        public int Level=>treeUpgrade?(emberUpgrade?3:2):1;
        public int DisplayLevel=>run.Training?1:Level;
        /// <summary>
        /// Training always shows level 1, so it needs 3 hits; otherwise levels 1, 2 and 3 need 3, 2
        /// and 1 hits.
        /// </summary>
        public int HitsPerTree=>4-DisplayLevel;
        public string RomanLevel=>DisplayLevel==1?"I":DisplayLevel==2?"II":"III";
        public string HitDescription=>HitsPerTree==1?"1 сильный удар":HitsPerTree+" сильных удара";
        public bool NoticeActive=>!run.Training&&run.Outcome==NightOutcome.Playing&&run.Elapsed<noticeUntil;

        private void Awake()=>Load();
        private void OnEnable(){fire.Restarted+=ResetNotice;}
        private void OnDisable(){fire.Restarted-=ResetNotice;}
        private void Update(){if(appliedHits!=HitsPerTree)Apply();}

        public void Load()
        {
            treeUpgrade=PlayerPrefs.GetInt(TreeKey,0)==1;emberUpgrade=PlayerPrefs.GetInt(EmberKey,0)==1;
            Apply();
        }

        public bool UnlockTreeUpgrade()=>Unlock(true);
        public bool UnlockEmberUpgrade()=>Unlock(false);

        private bool Unlock(bool tree)
        {
            // An unlock is refused outside live play, for the ember upgrade before the tree
            // upgrade, and for an upgrade already owned, so each call sets at most one flag.
            if(run.Training||run.Paused||run.Outcome!=NightOutcome.Playing||(!tree&&!treeUpgrade)||(tree?treeUpgrade:emberUpgrade))return false;
            var previous=Level;
            if(tree)treeUpgrade=true;else emberUpgrade=true;
            PlayerPrefs.SetInt(tree?TreeKey:EmberKey,1);PlayerPrefs.Save();
            Apply();
            // The notice runs on the run's own elapsed time, so pausing the run also stops its
            // countdown.
            if(Level>previous)noticeUntil=run.Elapsed+6f;
            return Level>previous;
        }

        private void ResetNotice()
        {
            noticeUntil=0;Apply();
        }

        private void Apply()
        {
            // The count is recorded before the null check, which keeps Update from retrying every
            // frame when no trees are assigned.
            appliedHits=HitsPerTree;
            if(trees==null)return;
            foreach(var tree in trees)if(tree)tree.SetRequiredHits(appliedHits);
        }
    }
}
