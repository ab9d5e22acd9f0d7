/*
 * Sells items through DravoliaPayment. It reuses a payment that is already valid for the SKU, or
 * else sends the user to a payment page and verifies the payment when they come back. PurchaseItem
 * first fetches pending payments. If a pending payment exists or a new one is requested, it stores
 * a verification closure in pendingAction and opens the payment URL, and OnApplicationPause runs
 * that closure once when the app resumes. ConsumeItem marks the payment as used, looked up by the
 * paymentId stored in the purchase meta.
 */
using UnityEngine;
using UnityEngine.Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using RALVORIA.PrivelixGameCenter;
using static RALVORIA.PrivelixGameCenter.DravoliaPayment;

public class ZarinpalIAPHandler : IAPHandler
{
    Action pendingAction;

    /// <summary>
    /// Reports prices in toman and tags responses with its own market name; these values override
    /// the base defaults after base.init has logged.
    /// </summary>
    protected override void init()
    {
        base.init();
        IsToman = true;
        Market = "igcwebmarket";
    }

    public override void PurchaseItem(string sku, JObject metaData, Action<IAPError, PurchaseResponse> onResult)
    {
        DravoliaPayment.GetPendingPayments((err0, payments) =>
        {
            if (err0 != null)
            {
                onResult(IAPError.Create(err0.ToString()), null);
                return;
            }

            // A payment already marked Valid for this SKU is returned at once without opening any
            // page, so an earlier paid but unconsumed purchase is recovered.
            var candidate = payments.Find(x => x.state == PaymentStatus.Valid && x.sku == sku);

            if (candidate != null)
            {
                // token and the meta's paymentId carry the same id; meta keeps it under paymentId
                // so ConsumeItem can read it back.
                onResult(null, new PurchaseResponse()
                {
                    market = Market,
                    token = candidate.paymentId,
                    meta = new JObject()
                    {
                        {"innerToken", candidate.token},
                        {"paymentId", candidate.paymentId},
                    },
                });
            }
            else
            {
                candidate = payments.Find(x => x.state == PaymentStatus.Pending && x.sku == sku);

                // The closure reads candidate when it runs, not when it is built, so the
                // assignment in the RequestPayment callback below makes it verify the newly
                // created payment.
                Action action = () =>
                {
                    DravoliaPayment.VerifyPayment(candidate.paymentId, (err, payment) =>
                    {
                        if (err != null)
                        {
                            onResult(IAPError.Create(err.ToString()), null);
                            return;
                        }

                        // Only a state other than Pending, Invalid and Consumed yields a success
                        // response; for example, a Valid verification returns the payment's id and
                        // token.
                        if (payment.state == PaymentStatus.Pending)
                        {
                            onResult(IAPError.Create(Localize.Get("Payment incomplete, please close the payment page and start a new purchase.")), null);
                            return;
                        }
                        else if (payment.state == PaymentStatus.Invalid)
                        {
                            onResult(IAPError.Create(Localize.Get("Payment Failed")), null);
                            return;
                        }
                        else if (payment.state == PaymentStatus.Consumed)
                        {
                            onResult(IAPError.Create(Localize.Get("Invalid Transaction")), null);
                            return;
                        }

                        onResult(null, new PurchaseResponse()
                        {
                            market = Market,
                            token = payment.paymentId,
                            meta = new JObject()
                            {
                                {"innerToken", payment.token},
                                {"paymentId", payment.paymentId},
                            },
                        });
                    });
                };

                if (candidate != null)
                {
                    // onResult is not called here; it fires only after the user returns to the app
                    // and verification completes.
                    pendingAction = action;

                    Debug.Log("Openning " + candidate.paymentUrl);

                    Application.OpenURL(candidate.paymentUrl);
                }
                else
                {
                    DravoliaPayment.RequestPayment(sku, Gateway.ZarinPal, (err1, res) =>
                    {
                        if (err1 != null)
                        {
                            onResult(IAPError.Create(err1.ToString()), null);
                            return;
                        }

                        candidate = res;
                        pendingAction = action;

                        Debug.Log("Openning " + res.paymentUrl);

                        Application.OpenURL(res.paymentUrl);
                    });
                }
            }
        });
    }

    public override void ConsumeItem(string sku, JObject purchase, Action<IAPError> onResult)
    {
        // Expects purchase to be the meta built in PurchaseItem and reads its paymentId entry.
        DravoliaPayment.ConsumePayment((string) purchase["paymentId"], err =>
        {
            if (err != null)
            {
                onResult(IAPError.Create(err.ToString()));
                return;
            }

            onResult(null);
        });
    }

    private void OnApplicationPause(bool pause)
    {
        // Resuming (pause false) runs the stored verification once; clearing it afterwards stops
        // later resumes from verifying again.
        if (!pause && pendingAction != null)
        {
            pendingAction();
            pendingAction = null;
        }
    }

    public class PurchaseErrorCode
    {
        public const string UserCancelled = "User canceled.";
        public const string BillingUnavailable = "Billing service unavailable on device.";

        /// <summary>
        /// Maps the two known error strings to localized messages and any other string to a generic
        /// purchase error.
        /// </summary>
        public static string GetMessage(string error)
        {
            switch (error)
            {
                case UserCancelled:
                    return Localize.Get("Purchase is cancelled");
                case BillingUnavailable:
                    return Localize.Get("Purchase is not available, please make sure you have the Cafe Bazaar app installed");
                default:
                    return Localize.Get("Purchase error");
            }
        }
    }
}
