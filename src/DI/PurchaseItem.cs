/*
 * Shop entry whose CreateItem copies a PurchaseData's sprite, description and prize into its UI.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DI {
    public class PurchaseItem : MonoBehaviour {
        public Text description;
        public Image render;
        public int prize;

        public void PurchaseComplete() {
        }

        public void CreateItem(PurchaseManager.PurchaseData data) {
            render.sprite = data.render;
            description.text = data.description;
            prize = data.prize;
        }
    }
}
