/*
 * Stores tunable sound entries as an asset; each entry pairs a CampSound id with a clip, gain,
 * minimum replay interval in seconds and a pitch-variation flag.
 */
using System;using UnityEngine;
namespace ElraNix.Audio {
public enum CampSound{AxeSwing,AxeHit,TreeFall,LogDrop,PaperIgnite,WetHiss,AxePickup,AxeRack,LogPickup,PaperPickup,ConveyorLoop,Delivery,EmberPop,EmberReturn,Regrow,LowHeat,UiClick,MenuOpen,MenuClose,FireOut,Victory,Defeat,Campfire,Wind,UiNotification,PaperReturn}
[Serializable]public sealed class CampSoundEntry{public CampSound id;public AudioClip clip;[Range(0f,1f)]public float gain=.4f;public float interval=.1f;public bool varyPitch=true;}
[CreateAssetMenu(menuName="ElraNix/Sound library")]
public sealed class CampSoundLibrary:ScriptableObject{
    public CampSoundEntry[] entries;
    /// <summary>
    /// Linear search returning the first matching entry, or null when none match or entries is
    /// unset.
    /// </summary>
    public CampSoundEntry Find(CampSound id){if(entries!=null)foreach(CampSoundEntry item in entries)if(item.id==id)return item;return null;}
}
}
