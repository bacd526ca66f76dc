/*
 * Passes control between the two sides in a PvP battle. During the wait phase, once no player unit
 * is controllable and unbroken, it checks whether any enemy unit can still act. If one can, it
 * swaps which side is player-controlled, at most once per round. At battle start on the PvP stage,
 * with the left side as player, it calls ChangeRightAsPlayer(true) and hides the turn text and
 * skip button if they are showing.
 */
using UnityEngine;

namespace EvmeTro
{
    public class PassiveAbility_135161769 : PassiveAbilityBase
    {
        /// <summary>
        /// Stops the swap from repeating on every fixed update in the same round. OnRoundEndTheLast
        /// clears it.
        /// </summary>
        bool hasTriggered = false;
        public override void OnFixedUpdateInWaitPhase(float delta)
        {
            if (hasTriggered)
            {
                return;
            }
            // Runs only once every player unit is uncontrollable or broken.
            if (!BattleObjectManager.instance._unitList.Exists(x => x.faction == Faction.Player && x.bufListDetail.IsControlable() && x.turnState != BattleUnitTurnState.BREAK))
            {
                // The enemy check runs with forceTrue set, and it is cleared right after so the
                // flag covers only that query.
                EnemyTeamStageManager_MomentoDePvP.forceTrue = true;
                bool enemyCanAct = BattleObjectManager.instance._unitList.Exists(x => x.faction == Faction.Enemy && x.bufListDetail.IsControlable() && x.turnState != BattleUnitTurnState.BREAK);
                EnemyTeamStageManager_MomentoDePvP.forceTrue = false;
                if (enemyCanAct)
                {
                    // Which side to hand over depends on isLeftPlayer: ChangeLeftAsPlayer(false)
                    // when it is false, ChangeRightAsPlayer(false) when it is true.
                    if (!EvmeTro_Initializer.isLeftPlayer)
                    {
                        EvmeTro_Initializer.ChangeLeftAsPlayer(false);
                    }
                    else
                    {
                        EvmeTro_Initializer.ChangeRightAsPlayer(false);
                    }
                    hasTriggered = true;
                }
            }
        }

        public override void OnRoundEndTheLast()
        {
            hasTriggered = false;
        }

        public override void OnStartBattle()
        {
            // Applies only on the PvP stage and only when the left side is the player.
            if (Singleton<StageController>.Instance.GetStageModel().ClassInfo.id == EvmeTro_Initializer.pvpStage && EvmeTro_Initializer.isLeftPlayer)
            {
                EvmeTro_Initializer.ChangeRightAsPlayer(true);
                if (PhaseChecker.turnText != null && PhaseChecker.turnText.gameObject.activeSelf)
                {
                    PhaseChecker.turnText.gameObject.SetActive(false);
                }
                if (EvmeTro_Initializer.phaseChecker.skipButtonOb != null && EvmeTro_Initializer.phaseChecker.skipButtonOb.gameObject.activeSelf)
                {
                    EvmeTro_Initializer.phaseChecker.skipButtonOb.gameObject.SetActive(false);
                }
            }
        }
    }
}
