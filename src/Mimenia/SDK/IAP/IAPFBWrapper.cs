/*
 * Store wrapper that buys products through Facebook Canvas payments. `Start` registers it as the
 * shared `Instance`, so static purchase calls reach `Buy`. `HandleResult` grants the product named
 * in the reply, then posts a consume request for the returned purchase token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;
using Facebook.Unity;
using Mimenia.SDK.Items;

using Debug = UnityEngine.Debug;

namespace Mimenia.SDK.IAP
{
    public class IAPFBWrapper : IAPWrapper
    {
        public IAPFBWrapper() 
        {}

        void Start() { Instance = this; }
        
        public override void Buy(string pBundle)
        {
            string payload = AccessToken.CurrentAccessToken.UserId + ":" + pBundle + ":" + Time.time;
            // The reply comes back asynchronously in `HandleResult`, not as a return value.
            FB.Canvas.PayWithProductId(pBundle, "purchaseiap", null, null, HandleResult);
        }

        void HandleResult(IResult result)
        {
            if (result == null)
            {
                Debug.Log("Null Response");
                return;
            }

            if (!string.IsNullOrEmpty(result.Error))
            {
                Debug.LogError("FB result : " + result.Error);
                return;
            }

            // Both keys are read by direct indexing, so a success reply without them throws here.
            string identifier = ((IDictionary<string, object>)result.ResultDictionary)["product_id"].ToString();
            string purchaseToken = ((IDictionary<string, object>)result.ResultDictionary)["purchase_token"].ToString();

            PlayerItems.purchase(identifier);

            // Consumes the purchase token through the Graph API, authorized with the current
            // user's access token.
            string url = String.Format("/{0}/consume?access_token={1}", purchaseToken, AccessToken.CurrentAccessToken.TokenString);
            FB.API(url, HttpMethod.POST, null);
        }
    }
}
