/*
 * Builds the shop list at Start, one PurchaseItem for each purchaseDatas entry under
 * purchaseHolder, and shows or hides the panel. Close shrinks this transform to zero with DOTween
 * over 0.35 s, then deactivates root. Open restores full scale first, because an earlier Close
 * left it at zero.
 */
using ZALVALIX;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using DG.Tweening;

namespace DI {
    public class PurchaseManager : MonoBehaviour {
        [FoldoutGroup("References")]
        public GameObject root;
        [FoldoutGroup("References")]
        public PurchaseItem purchaseItem;
        [FoldoutGroup("References")]
        public RectTransform purchaseHolder;

        [FoldoutGroup("Datas")]
        [SerializeField]
        private List<PurchaseData> purchaseDatas;

        [System.Serializable]
        public class PurchaseData {
            public string description;
            public Sprite render;
            public int prize;
        }

        private void CreatePurchaseItem() {
            for (int i = 0; i < purchaseDatas.Count; i++) {
                var item = Instantiate(purchaseItem, purchaseHolder);
                item.CreateItem(purchaseDatas[i]);
            }
        }

        void Start() {
            CreatePurchaseItem();
        }

        public void Open() {
            transform.localScale = Vector3.one;
            root.SetActive(true);
        }

        public void Close() {
            transform.DOScale(0, 0.35f);
            // Uses the tween's 0.35 duration, so root turns off once the shrink has played.
            Delegate.Schedule(this, 0.35f, () => {
                root.SetActive(false);
            });
        }
    }
}
