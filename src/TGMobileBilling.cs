/*
 * Handles purchase results that arrive as JSON strings. Each purchase is sent to the server for
 * verification through TGWWW, and its revenue is reported to Adjust using the price from the shop
 * table. The item is consumed through the Android activity once the server accepts it or reports
 * it as already granted. Pending purchases are handled one at a time by a coroutine that waits on
 * the shared GetResult flag, which both response callbacks set.
 */
using System;
using UnityEngine;
using System.Collections;
using LitJson;
using System.Collections.Generic;

public class TGMobileBilling : MonoBehaviour
{
    /// <summary>
    /// ProcessNotConsumeItems sets this to false before each request, and either response callback
    /// sets it to true; the coroutine polls it.
    /// </summary>
    bool GetResult;
    
    // 과금 결과가 올때 호출하는 곳
    public void OnBuyItemResponse(string args)
    {
        Debug.Log("OnBuyItemResponse args = " + args);

        // The waiting indicator is hidden before the empty check, so it is cleared even when no
        // purchase data arrives.
        TGWaitRing.Instance.Hide();
        if (args == string.Empty)
        {
            return;

        }

        // Reads the keys signiture, productId, purchaseToken and purchaseData; the verification
        // request is sent before the revenue lookup.
        JsonData jsonData = JsonMapper.ToObject(args);
       
        TGWWW.Instance.RequestHttp(new TGPacketCheckAndInAppBilling((string)jsonData["signiture"], (string)jsonData["productId"],  (string)jsonData["purchaseToken"],  (string)jsonData["purchaseData"]), OnResponsePurchase);
        
        // Linear search of the shop table by Android product code; price stays 0 when no row
        // matches, so the event is still tracked with zero revenue.
        double price = 0;
        for (int i = 0; i < TGShopsTable.Instance.m_Items.Count; i++)
        {
            if (TGShopsTable.Instance.m_Items[i].AndroidShopCode == (string)jsonData["productId"])
            {
                price = TGShopsTable.Instance.m_Items[i].Price.Value;
                break;
            }
        }

        string eventKey = (string)jsonData["productId"];
        // Strips the package prefix, leaving a bare key such as supergodstone120 for the token
        // lookup.
        eventKey = eventKey.Replace("com.torvatra.games.kamihora.", string.Empty);
        eventKey = GetAdjustEventToken(eventKey);

        com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent(eventKey);
        adjustEvent.setRevenue(price, "JPY");
        com.adjust.sdk.Adjust.trackEvent(adjustEvent);
    }

    /// <summary>
    /// Maps a bare product key to its Adjust event token by exact, case-sensitive match; an unknown
    /// key yields an empty string, which the callers pass to AdjustEvent unchanged.
    /// </summary>
    private string GetAdjustEventToken(string eventKey)
    {
        if (eventKey.Equals("supergodstone120"))
        {
            return "ADJUST_TOKEN_SUPERGODSTONE120";
        }
        else if (eventKey.Equals("supergodstone480"))
        {
            return "ADJUST_TOKEN_SUPERGODSTONE480";
        }
        else if (eventKey.Equals("supergodstone960"))
        {
            return "ADJUST_TOKEN_SUPERGODSTONE960";
        }
        else if (eventKey.Equals("supergodstone2000"))
        {
            return "ADJUST_TOKEN_SUPERGODSTONE2000";
        }
        else if (eventKey.Equals("supergodstone3500"))
        {
            return "ADJUST_TOKEN_SUPERGODSTONE3500";
        }
        else if (eventKey.Equals("supergodstone5500"))
        {
            return "ADJUST_TOKEN_SUPERGODSTONE5500";
        }
        else if (eventKey.Equals("supergodstone9800"))
        {
            return "ADJUST_TOKEN_SUPERGODSTONE9800";
        }
        else if (eventKey.Equals("firstpurchasesupergodstone1"))
        {
            return "ADJUST_TOKEN_FIRSTPURCHASESUPERGODSTONE1";
        }
        else if (eventKey.Equals("firstpurchasesupergodstone2"))
        {
            return "ADJUST_TOKEN_FIRSTPURCHASESUPERGODSTONE2";
        }
        else if (eventKey.Equals("firstpurchasesupergodstone3"))
        {
            return "ADJUST_TOKEN_FIRSTPURCHASESUPERGODSTONE3";
        }
        else if (eventKey.Equals("firstpurchasepackage1"))
        {
            return "ADJUST_TOKEN_FIRSTPURCHASEPACKAGE1";
        }
        
        return string.Empty;
    }

    /// <summary>
    /// The "items" value is itself a JSON string holding an array, so it is parsed a second time
    /// before the entries are processed.
    /// </summary>
    public void OnSetNotConsumeItems(string args)
    {
        Debug.Log("OnSetNotConsumeItems args = " + args);

        if (args == string.Empty)
        {
            return;
        }

        JsonData jsonData = JsonMapper.ToObject(args);

        // A payload without "items" is ignored, as is an empty argument.
        if (!jsonData.HasValue("items"))
        {
            return;
        }

        StartCoroutine(ProcessNotConsumeItems(JsonMapper.ToObject((string)jsonData["items"])));
    }

    /// <summary>
    /// Each entry gets a verification request and the same revenue tracking as a live purchase. The
    /// coroutine then yields frames until a callback sets GetResult, so entries are verified in
    /// order.
    /// </summary>
    IEnumerator ProcessNotConsumeItems(JsonData jsonData)
    {
        for (int i = 0; i < jsonData.Count; i++)
        {
            // Reset before each request so that a result left from the previous entry does not
            // release the wait early.
            GetResult = false;
            TGWWW.Instance.RequestHttp(new TGPacketCheckAndInAppBilling((string)jsonData[i]["signiture"], (string)jsonData[i]["productId"], (string)jsonData[i]["purchaseToken"], (string)jsonData[i]["purchaseData"]), OnResponsePurchaseSilent, false);
            
            double price = 0;
            for (int j = 0; j < TGShopsTable.Instance.m_Items.Count; j++)
            {
                if (TGShopsTable.Instance.m_Items[j].AndroidShopCode == (string)jsonData[i]["productId"])
                {
                    price = TGShopsTable.Instance.m_Items[j].Price.Value;
                    break;
                }
            }

            string eventKey = (string)jsonData[i]["productId"];
            eventKey = eventKey.Replace("com.torvatra.games.kamihora.", string.Empty);
            eventKey = GetAdjustEventToken(eventKey);

            com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent(eventKey);
            adjustEvent.setRevenue(price, "JPY");
            com.adjust.sdk.Adjust.trackEvent(adjustEvent);

            while (!GetResult)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// On success, grants the item through HandlePurchaseItem, consumes it on the device and
    /// refreshes the shop detail window if one exists. On a UIMsgAlreadyGetItem failure, the token
    /// is still consumed.
    /// </summary>
    void OnResponsePurchase(bool Success, JsonData Recv)
    {
        bool isSuccessed = (bool)Recv["ret"];
        if(isSuccessed)
        {
            TGWWWPacketHandler.Instance.HandlePurchaseItem(Recv);
            ConsumeItem((string)Recv["token"]);
            if(TGWndShopDetail.Instance) TGWndShopDetail.Instance.StartCoroutine(TGWndShopDetail.Instance.WaitInfo());
        }
        else
        {
            // 이미 구매한 아이템이라면
            if (Recv.HasValue("error_string") && (string)Recv["error_string"] == "UIMsgAlreadyGetItem")
            {
                ConsumeItem((string)Recv["token"]);
            }
        }
        // Set on every path, which releases the queue coroutine if one is waiting.
        GetResult = true;
    }

    /// <summary>
    /// Same handling as OnResponsePurchase, but passes true to HandlePurchaseItem; the queued
    /// pending items use this callback.
    /// </summary>
    void OnResponsePurchaseSilent(bool Success, JsonData Recv)
    {
        bool isSuccessed = (bool)Recv["ret"];
        if (isSuccessed)
        {
            TGWWWPacketHandler.Instance.HandlePurchaseItem(Recv, true);
            ConsumeItem((string)Recv["token"]);
            if (TGWndShopDetail.Instance) TGWndShopDetail.Instance.StartCoroutine(TGWndShopDetail.Instance.WaitInfo());
        }
        else
        {
            // 이미 구매한 아이템이라면
            if (Recv.HasValue("error_string") && (string)Recv["error_string"] == "UIMsgAlreadyGetItem")
            {
                ConsumeItem((string)Recv["token"]);
            }
        }
        GetResult = true;
    }

    /// <summary>
    /// Goes through the Android Java bridge and calls the main activity's static ConsumeItem with
    /// the current Unity activity and the purchase token.
    /// </summary>
    void ConsumeItem(string token)
    {
        AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = player.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaClass androidCls = new AndroidJavaClass("com.torvatra.games.kamihora.TGMainActivity");
        androidCls.CallStatic("ConsumeItem", currentActivity, token);
    }
}
