/*
 * A second stage that switches the owner to the "XiaoDistort" skin once and gives +1 power to
 * attack dice. At the end of a round with emotion level 4 or more, it grants three personal EGO
 * cards and passive 250236, then removes itself. Its display data comes from passive entry 250136.
 */
using TMPro;
using UnityEngine;
using LOR_DiceSystem;
using UI;
using System.Security.Cryptography;

namespace EvmeTro
{
    internal class PassiveAbility_13516169 : PassiveAbilityBase
    {
        /// <summary>
        /// Per instance, so the skin is set only on the first round start after this passive is
        /// added.
        /// </summary>
        private bool _bChangeSkin;

        public override void OnRoundStart()
        {
            if (!_bChangeSkin)
            {
                this.owner.view.SetAltSkin("XiaoDistort");
                _bChangeSkin = true;
            }
        }

        public override void OnRoundEndTheLast()
        {
            // The cards and the next passive are added before DestroyPassive, so the hand-off
            // completes in the same end-of-round call.
            if (base.owner.emotionDetail.EmotionLevel >= 4)
            {
                this.owner.personalEgoDetail.AddCard(610001);
                this.owner.personalEgoDetail.AddCard(610021);
                this.owner.personalEgoDetail.AddCard(610022);
                this.owner.passiveDetail.AddPassive(new PassiveAbility_250236());
                this.owner.passiveDetail.DestroyPassive(this);
                return;
            }
        }

        public override void BeforeRollDice(BattleDiceBehavior behavior)
        {
            // Only attack dice get the bonus; defensive dice roll unchanged.
            if (base.IsAttackDice(behavior.Detail))
            {
                behavior.ApplyDiceStatBonus(new DiceStatBonus
                {
                    power = 1
                });
            }
        }

        public override void OnCreated()
        {
            // Name, description, rarity and flags come from entry 250136.
            PassiveXmlInfo passiveInfo = Singleton<PassiveXmlList>.Instance.GetData(250136);
            base.name = Singleton<PassiveDescXmlList>.Instance.GetName(250136);
            base.desc = Singleton<PassiveDescXmlList>.Instance.GetDesc(250136);
            base.rare = passiveInfo.rare;
            base.InnerTypeId = passiveInfo.InnerTypeId;
            base.isNegative = passiveInfo.isNegative;
        }
    }
}
