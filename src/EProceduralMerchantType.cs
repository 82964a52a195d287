/*
 * Merchant kinds with explicit values from 0 to 5; None is 0.
 */
using UnityEngine;
public enum EProceduralMerchantType
{
    None = 0,

    Vendor = 1,
    SmallVendor = 2,
    MerchantUnionVendor = 3,
    VendorButNoItem = 4, 
    PotionVendor = 5,
}
