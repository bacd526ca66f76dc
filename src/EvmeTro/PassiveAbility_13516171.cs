/*
 * Reduces both incoming damage and stagger damage by a value drawn from RandomUtil.Range(1, 2).
 * Each reduction is drawn separately on every call. Display data comes from passive entry 1300001.
 */
using System;
using UnityEngine;

namespace EvmeTro
{
    internal class PassiveAbility_13516171 : PassiveAbilityBase
    {
        public override int GetDamageReduction(BattleDiceBehavior behavior)
        {
            return RandomUtil.Range(1, 2);
        }

        public override int GetBreakDamageReduction(BattleDiceBehavior behavior)
        {
            return RandomUtil.Range(1, 2);
        }

        public override void OnCreated()
        {
            // Name, description, rarity and flags come from entry 1300001.
            PassiveXmlInfo passiveInfo = Singleton<PassiveXmlList>.Instance.GetData(1300001);
            base.name = Singleton<PassiveDescXmlList>.Instance.GetName(1300001);
            base.desc = Singleton<PassiveDescXmlList>.Instance.GetDesc(1300001);
            base.rare = passiveInfo.rare;
            base.InnerTypeId = passiveInfo.InnerTypeId;
            base.isNegative = passiveInfo.isNegative;
        }
    }
}
