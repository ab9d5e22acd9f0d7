/*
 * Static calls to the payment endpoints of the service used by DravoliaAuthentication. Each sends
 * the stored userId and loginToken in a JObject body through Utils.SendAsyncRequest.
 * RequestPayment creates a payment for a SKU at a gateway and returns a Payment carrying its URL.
 * VerifyPayment and GetPendingPayments return Payment records with their state, and ConsumePayment
 * posts a payment id to the consume endpoint.
 */
using RALVORIA.Common;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;
using static RALVORIA.PrivelixGameCenter.DravoliaPayment;

namespace RALVORIA.PrivelixGameCenter
{
    using Utils = RALVORIA.Common.Utils;
    public class DravoliaPayment
    {
        /// <summary>
        /// Reuses the authentication base URL, so both classes call the same host.
        /// </summary>
        const string baseUrl = DravoliaAuthentication.baseUrl;

        public enum PaymentStatus { Valid, Invalid, Pending, Consumed }

        public class Payment
        {
            public string paymentId;
            public string paymentUrl;
            public string app;
            public string sku;
            public string token;
            public PaymentStatus state;
        }

        public enum Gateway { ZarinPal }

        /// <summary>
        /// The gateway is sent in lower case, so Gateway.ZarinPal becomes "zarinpal". The callback
        /// URL uses the app identifier as its scheme.
        /// </summary>
        public static void RequestPayment(string sku, Gateway gateway, System.Action<Error, Payment> onResult)
        {
            Utils.SendAsyncRequest<Payment>("POST", baseUrl + "/payment/request", new JObject
            {
                { "userId", DravoliaAuthentication.cachedUserId },
                { "loginToken", DravoliaAuthentication.cachedLoginToken },
                { "gateway", gateway.ToString().ToLowerInvariant() },
                { "appPackage", Application.identifier },
                { "sku", sku },
                { "callbackUrl", Application.identifier + "://dravolia-payment" },
            }, onResult);
        }

        public static void ConsumePayment(string paymentId, System.Action<Error> onResult)
        {
            Utils.SendAsyncRequest<string>("POST", baseUrl + "/payment/consume", new JObject
            {
                { "userId", DravoliaAuthentication.cachedUserId },
                { "loginToken", DravoliaAuthentication.cachedLoginToken },
                { "paymentId", paymentId },
            }, (err, res) =>
            {
                // The response body is discarded; the caller only learns whether an error
                // occurred.
                onResult.Invoke(err);
            });
        }

        /// <summary>
        /// Pending payments are listed for this app's identifier only.
        /// </summary>
        public static void GetPendingPayments(System.Action<Error, List<Payment>> onResult)
        {
            Utils.SendAsyncRequest<List<Payment>>("POST", baseUrl + "/payment/get-pending-payments", new JObject
            {
                { "userId", DravoliaAuthentication.cachedUserId },
                { "loginToken", DravoliaAuthentication.cachedLoginToken },
                { "app", Application.identifier },
            }, onResult);
        }

        public static void VerifyPayment(string paymentId, System.Action<Error, Payment> onResult)
        {
            Utils.SendAsyncRequest<Payment>("POST", baseUrl + "/payment/verify", new JObject
            {
                { "userId", DravoliaAuthentication.cachedUserId },
                { "loginToken", DravoliaAuthentication.cachedLoginToken },
                { "paymentId", paymentId }
            }, onResult);
        }
    }
}
