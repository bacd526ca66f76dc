using TMPro;
using UnityEngine;
using LOR_DiceSystem;
using System.Security.Cryptography;

namespace EvmeTro
{
    internal class PassiveAbility_13516170 : PassiveAbilityBase
    {
        public override void OnRoundStart()
        {
            var _list = this.owner.personalEgoDetail.GetHand();
            bool flag = _list.Exists((BattleDiceCardModel x) => x.GetID() == _gun);
            bool flag2 = _list.Exists((BattleDiceCardModel x) => x.GetID() == _gon);
            bool flag3 = _list.Exists((BattleDiceCardModel x) => x.GetID() == _gam);
            bool flag4 = _list.Exists((BattleDiceCardModel x) => x.GetID() == _li);
            if (!flag && !flag2 && !flag3 && !flag4)
            {
                this.owner.personalEgoDetail.AddCard(_gun);
                this.owner.personalEgoDetail.AddCard(_gon);
                this.owner.personalEgoDetail.AddCard(_gam);
                this.owner.personalEgoDetail.AddCard(_li);
            }
        }

        public override void OnCreated()
        {
            PassiveXmlInfo passiveInfo = Singleton<PassiveXmlList>.Instance.GetData(260001);
            base.name = Singleton<PassiveDescXmlList>.Instance.GetName(260001);
            base.desc = Singleton<PassiveDescXmlList>.Instance.GetDesc(260001);
            base.rare = passiveInfo.rare;
            base.InnerTypeId = passiveInfo.InnerTypeId;
            base.isNegative = passiveInfo.isNegative;
        }

        private int _gun = 701021;
        private int _gon = 701022;
        private int _gam = 701023;
        private int _li = 701024;
    }
}
