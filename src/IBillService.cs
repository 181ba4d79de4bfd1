/*
 * Declares a REST-style WCF contract of five HTTP GET operations: two take a mobile number and SMS
 * text, and three look up bill, ledger or consumer data by consumer number, location and bill
 * month. Each returns a Stream, so the implementing service writes the response body itself.
 */
using Newtonsoft.Json;
using System;
using System.Data.OracleClient;
using System.IO;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;

namespace WebApplication1
{
    /// <summary>
    /// With WebGet and no UriTemplate, each parameter binds to the query-string argument of the
    /// same name, and the operation name forms the URL path.
    /// </summary>
    [ServiceContract]
    interface IBillService
    {

        // ============================== FOR SMS ==========================

        [WebGet]
        [OperationContract]
        Stream GetBillInformation(String Mobile, String SmsBody);

        // Test Service
        [WebGet]
        [OperationContract]
        Stream ServiceTest(String Mobile, String SmsBody);
        // ============================== END FOR SMS =======================



        // ============================== FOR WEB DATA ACCESS ==========================


        // Consumer Bill Information
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        Stream GetBill(String LocationCode, String ConsumerNumber, String BillMonth);

        // Consumer Ledger
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        Stream GetLedger(String LocationCode, String ConsumerNumber, String FromBillMonth, String ToBillMonth);

        // Consumer Information
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        Stream GetConsumerInfo(String ConsumerNumber);

        // ============================== END FOR WEB DATA ACCESS ======================

    }
}
