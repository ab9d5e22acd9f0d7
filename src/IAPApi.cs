/*
 * Builds a purchase verification request from a store purchase response and queues it with
 * RalbeZa.RalbeZa.Instance as an IAPRequestB. That object's run method sends the request through
 * MainApi and records the outcome in done. On error the state goes back to Created and onResult is
 * not called. On success the state becomes Done and onResult receives the response.
 */
using System;
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.MetaMessage;
using RalbeZa;
using UnityEngine;

internal class IAPApi
{
    private static IAPApi _Instance;

    /// <summary>
    /// Created on the first read and reused on every later read.
    /// </summary>
    public static IAPApi Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = new IAPApi();
            }

            return _Instance;
        }
    }

    public void SendIAPCheck(string sku, IAPHandler.PurchaseResponse response,
        Action<RPCError, IAPVerifyResponse> onResult)
    {
        var sendMsg = new IAPVerifyRequest();

        sendMsg.sku = sku;
        
        // A null market is sent as "Test". Any other value, including an empty string, is passed
        // through unchanged.
        if (response.market == null){
            sendMsg.market = "Test";
        }
        else
        {
            sendMsg.market = response.market;
        }
            
        sendMsg.Token = response.token;
        sendMsg.metaData = response.meta;

        RalbeZa.RalbeZa.Instance.addImportantRequest(new IAPRequestB()
        {
            onResult = onResult,
            sendMsg = sendMsg,
        });
    }

    public class IAPRequestB : RalbeZa.RalbeZa.ImportantRequest
    {
        public IAPVerifyRequest sendMsg;
        public Action<RPCError, IAPVerifyResponse> onResult;

        public override bool run()
        {
            MainApi.Instance.SendRPC<IAPVerifyResponse>(sendMsg,
                (er, msg) =>
                {
                    if (er != null)
                    {
                        Debug.Log("--------------IAP add er--------------");
                        // An error only resets the state to Created, so the caller's onResult
                        // hears only about successful verifications.
                        this.done = State.Created;
                    }
                    else
                    {
                        Debug.Log("--------------IAP add done--------------");
                        this.done = State.Done;
                        onResult(er, msg);
                    }
                }
            );
            // Always returns false. The outcome is reported later, through done inside the RPC
            // callback.
            return false;
        }
    }
}
