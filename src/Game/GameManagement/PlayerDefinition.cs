/*
 * Holds one race participant's state. Setting PadIndex keeps Profile in step, and IsHuman reads
 * that binding. ComparePlayerByTournament orders players by cups won.
 */
using System;
using Game.ProfileManagement;

namespace Game.GameManagement
{
  public class PlayerDefinition
  {
    /// <summary>
    /// A value of -1 means no pad is bound; the setter then clears Profile.
    /// </summary>
    int padIndex = -1;
    public int Index;
    public int LastRank = -1;
    public Profile Profile;
    public CarDefinition CarDefinition;
    public float TotalTime;
    public int GoldCups; // Cumulated for Tournament
    public int SilverCups; // Cumulated for Tournament
    public int BronzeCups; // Cumulated for Tournament
    public int LastUsedCamera = 0;

    public PlayerDefinition(int Index)
    {
      this.Index = Index;
    }

    public bool IsHuman
    {
      get { return (PadIndex != -1); }
    }

    public int PadIndex
    {
      get { return padIndex; }
      // Any value other than -1 is used directly as an index into the profile manager's profile
      // list, so it must be in range.
      set
      {
        padIndex = value;
        if (value == -1)
          Profile = null;
        else
          Profile = Globals.profileManager.profile[value];
      }
    }

    /// <summary>
    /// Gold, then silver, then bronze decide the order, with more cups first. For example, a with 2
    /// gold and 0 silver against b with 2 gold and 1 silver returns 1, so b sorts ahead. A tie on
    /// all three returns 0.
    /// </summary>
    public static int ComparePlayerByTournament(PlayerDefinition a,
                                                PlayerDefinition b)
    {
      // Sort by number of cups
      if (a.GoldCups > b.GoldCups)
        return -1;
      else if (a.GoldCups < b.GoldCups)
        return 1;
      else if (a.SilverCups > b.SilverCups)
        return -1;
      else if (a.SilverCups < b.SilverCups)
        return 1;
      else if (a.BronzeCups > b.BronzeCups)
        return -1;
      else if (a.BronzeCups < b.BronzeCups)
        return 1;
      else
        return 0;
    }
  }
}
