/*
 * Holds inspector data for one purchase: product id, whether it grants currency or a virtual good
 * and how much, a consumable flag, a tracking price, and per-store id overrides.
 */
using UnityEngine;

public class SfPurchase : MonoBehaviour {
    /// <summary>
    /// Marked serializable so that each store's _override flag and _id show up in the inspector.
    /// </summary>
    [System.Serializable]
        public class SfPurchaseOverrideID
        {
            public bool _override;
            public string _id;
        }
        public string _id;
        public bool _isCurrency;
        public string _virtualGoodId;
        public int _amount;
        public bool _consumable;
        public double trackingPrice = 0;
        
        public SfPurchaseOverrideID _googlePlay = new SfPurchaseOverrideID();
        
        public SfPurchaseOverrideID _amazonAppStore = new SfPurchaseOverrideID();
        
        public SfPurchaseOverrideID _appleAppStore = new SfPurchaseOverrideID();
        
        public SfPurchaseOverrideID _macAppStore = new SfPurchaseOverrideID();

        void Start ()
        {
        }

        void Update ()
        {
        }
}
