/*
 * True only when PlayerManager reports a free hand and the global carrying-object flag is clear.
 */
using JalroRen.Player;
using UnityEngine;

namespace JalroRen.Conditions
{
    public class Condition_PlayerHandIsFree : Condition
    {
        public override bool Check()
        {
            return PlayerManager.GetInstance().PlayerHandIsFree() && !FlagsManager.GetFlag(FlagName.PlayerIsCarringObject);
        }
    }
}
