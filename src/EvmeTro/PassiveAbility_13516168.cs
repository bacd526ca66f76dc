/*
 * A passive that, at the end of a round once the owner's emotion level is 2 or more, adds passives
 * 13516169 and 250336 and removes itself. It takes its displayed name, description and flags from
 * passive entry 250036, not from its own id.
 */
using UnityEngine;
using LOR_DiceSystem;
using System.Security.Cryptography;

namespace EvmeTro
{
    internal class PassiveAbility_13516168 : PassiveAbilityBase
    {
        public override void OnRoundEndTheLast()
        {
            // Removing itself after adding the next stage means this promotion happens at most
            // once per owner.
            if (base.owner.emotionDetail.EmotionLevel >= 2)
            {
                this.owner.passiveDetail.AddPassive(new PassiveAbility_13516169());
                this.owner.passiveDetail.AddPassive(new PassiveAbility_250336());
                this.owner.passiveDetail.DestroyPassive(this);
                return;
            }
        }

        public override void OnCreated()
        {
            // Copies rarity, inner type and negative flag from the XML entry so the passive shows
            // as entry 250036.
            PassiveXmlInfo passiveInfo = Singleton<PassiveXmlList>.Instance.GetData(250036);
            base.name = Singleton<PassiveDescXmlList>.Instance.GetName(250036);
            base.desc = Singleton<PassiveDescXmlList>.Instance.GetDesc(250036);
            base.rare = passiveInfo.rare;
            base.InnerTypeId = passiveInfo.InnerTypeId;
            base.isNegative = passiveInfo.isNegative;
        }
    }
}
