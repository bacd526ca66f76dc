/*
 * At each round start, puts four fixed personal EGO cards into the owner's hand, but only when
 * none of the four are there. Display data comes from passive entry 260001.
 */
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
            var hand = this.owner.personalEgoDetail.GetHand();
            bool hasGun = hand.Exists((BattleDiceCardModel x) => x.GetID() == _gun);
            bool hasGon = hand.Exists((BattleDiceCardModel x) => x.GetID() == _gon);
            bool hasGam = hand.Exists((BattleDiceCardModel x) => x.GetID() == _gam);
            bool hasLi = hand.Exists((BattleDiceCardModel x) => x.GetID() == _li);
            // The refill runs only when all four are absent, so a partly used set is not topped
            // up. If only _gam has been used, nothing is added until the other three are gone too.
            if (!hasGun && !hasGon && !hasGam && !hasLi)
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

        /// <summary>
        /// Card ids checked and granted by OnRoundStart.
        /// </summary>
        private int _gun = 701021;
        private int _gon = 701022;
        private int _gam = 701023;
        private int _li = 701024;
    }
}
