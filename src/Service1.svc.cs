/*
 * Answers SMS bill and payment requests and serves bill, ledger and consumer records as JSON text
 * over a web service. The SMS path splits the message into words and turns its month word into a
 * six-digit cycle code with GetBillMonth. It then routes to GetBillInfo, or to GetPaymentInfo,
 * which runs PaymentMessage before its own receipt query. Bill and ledger reads open a connection
 * chosen by location code through the shared dalCommon helper. Consumer lookups instead walk the
 * active database list from the "ebc" configuration database until one returns rows. Every public
 * web operation writes its reply into a MemoryStream and sets the response content type to
 * text/plain.
 */
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using System.Text;
using System.Globalization;
using System.Web.Script.Serialization;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Data.OracleClient;
using System.Linq;
using DataTable = System.Data.DataTable;
using WebApplication1.Model;
using WebApplication1.Common;

namespace WebApplication1
{
    /// <summary>
    /// Service implementation whose per-instance fields hold the shared helper and the
    /// configuration connection string; the attribute allows it to run with or without ASP.NET
    /// compatibility mode.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class Service1 : IBillService
    {
        /// <summary>
        /// Shared helper that supplies connection strings, either by location code or built from
        /// host, port, service name and credentials.
        /// </summary>
        dalCommon objCommon = new dalCommon();
        /// <summary>
        /// Read when the instance is constructed, so a missing "ebc" entry in the configuration
        /// file fails construction with a NullReferenceException rather than failing at the first
        /// query.
        /// </summary>
        string constr = System.Configuration.ConfigurationManager.ConnectionStrings["ebc"].ConnectionString;

        public Service1()
        {
        }

        /// <summary>
        /// Zero-based month abbreviations; callers index it with month number minus one, so cycle
        /// month "03" gives Monthlist[2], "Mar".
        /// </summary>
        static ArrayList Monthlist = new ArrayList() { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

        /// <summary>
        /// Parses the SMS text and returns the reply as UTF-8 plain text; the reply is either a
        /// format hint, a bill message or a payment message.
        /// </summary>
        public Stream GetBillInformation(string Mobile, string SmsBody)
        {

            // Splits on single spaces after trimming and upper-casing, so two spaces in a row
            // produce an empty word and change the count checked below.
            string[] Receive = SmsBody.TrimStart().TrimEnd().ToUpper().Split(' ');
            string Sendmessage = "";

            // Needs exactly six words with a dash in the last one; the dash check ensures
            // GetBillMonth finds a year part after splitting on '-'. The first two words are not
            // examined.
            if (Receive.Length != 6 || !Receive[5].Contains("-"))
                Sendmessage += "Dear User\n Incorrect formate. Type RP <space> WELROBEX<space> B/P <space> LOCATION_CODE<SPACE> CONSUMER_NO<SPACE> BILLMONTH";

            else
            {
                // Third word picks the query: "B" for bill, "P" for payment; word four is the
                // location code, word five the consumer number and word six the month such as
                // "MAR-23".
                if (Receive[2] == "B")
                    Sendmessage = GetBillInfo(Receive[3], Receive[4], GetBillMonth(Receive[5]));
                else if (Receive[2] == "P")
                    Sendmessage = GetPaymentInfo(Receive[3], Receive[4], GetBillMonth(Receive[5]));

                else
                    Sendmessage += "Dear User\n Incorrect formate. Type RP <space> WELROBEX<space> B/P <space> LOCATION_CODE<SPACE> CONSUMER_NO<SPACE> BILLMONTH";

            }

            // Database exceptions from the helpers are not caught here, so they propagate out of
            // the operation instead of producing a reply.
            byte[] Result = Encoding.UTF8.GetBytes(Sendmessage);
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/plain";
            // The stream wraps the encoded bytes at position zero, so the caller reads the whole
            // reply from the start.
            MemoryStream memo = new MemoryStream(Result);
            return memo;
        }

        /// <summary>
        /// Returns a fixed plain-text confirmation without touching any database.
        /// </summary>
        public Stream ServiceTest(string Mobile, string SmsBody)
        {

            string Sendmessage = "";

            Sendmessage += "Service testing is successfull.";

            byte[] Result = Encoding.UTF8.GetBytes(Sendmessage);
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/plain";
            MemoryStream memo = new MemoryStream(Result);
            return memo;
        }


        /// <summary>
        /// Fetches one consumer's bill for one cycle and returns the rows as a JSON array, or null
        /// if anything throws.
        /// </summary>
        public Stream GetBill(string LocationCode, string ConsumerNumber, string BillMonth)
        {

            DataTable dt = new DataTable();
            // Consumer number matches CUSTOMER_NUM concatenated with its check digit. Bill_Month
            // takes characters 5–6 as the month and 1–4 as the year, so cycle "202303" becomes
            // "03/01/2023" and then a date. BILL_NO joins the invoice number with its check digit,
            // and CD is the last invoice character plus the check digit.
            string query = @"select 
                            CLS_KWH_SR_RDNG AS OPN_KWH_SR_RDNG,
                            SUBSTR(BC_BILL_IMAGE.AREA_CODE,1,3) AS BOOK_NO,
                            CONS_KWH_SR,
                             nvl(ENG_CHRG_SR,0)+ nvl(MINIMUM_CHRG,0)+ nvl(SERVICE_CHRG,0)+ nvl(DEMAND_CHRG,0) AS PRN_AMT,
                            NVL(CURRENT_VAT,0) AS CURRENT_VAT,
                            nvl(CURRENT_VAT,0.00)+ nvl(ENG_CHRG_SR,0)+ nvl(MINIMUM_CHRG,0)+ nvl(SERVICE_CHRG,0)+ nvl(DEMAND_CHRG,0) As BILL_MONTH_TOT,
                             nvl(BC_BILL_IMAGE.ADJUSTED_PRN ,0.00) as ADJUSTED_PRN,
                             nvl(BC_BILL_IMAGE.ADJUSTED_LPS ,0.00) as ADJUSTED_LPS,
                             nvl(BC_BILL_IMAGE.ADJUSTED_VAT ,0.00) as ADJUSTED_VAT,
                             nvl(BC_BILL_IMAGE.ARR_ADV_ADJ_PRN ,0.00) as ARR_ADV_ADJ_PRN,
                             (nvl(BC_BILL_IMAGE.ARR_ADV_ADJ_LPS ,0.00) + nvl(CURRENT_LPS,0.00) )as ARR_ADV_ADJ_LPS,
                             nvl(BC_BILL_IMAGE.ARR_ADV_ADJ_VAT ,0.00) as ARR_ADV_ADJ_VAT,
                            TOTAL_BILL,
                            BC_BILL_IMAGE.INVOICE_DATE,
                            BC_BILL_IMAGE.INVOICE_DUE_DATE,
                            to_date( substr(BC_BILL_IMAGE.BILL_CYCLE_CODE,5,2) ||'/' ||  '01' ||  '/' ||  substr(BC_BILL_IMAGE.BILL_CYCLE_CODE,1,4), 'MM/DD/YYYY') as Bill_Month,                           
                            --SUBSTR (BC_BILL_IMAGE.INVOICE_NUM,1,(LENGTH (BC_BILL_IMAGE.INVOICE_NUM) - 1)) AS BILL_NO,
                            (BC_BILL_IMAGE.INVOICE_NUM || BC_BILL_IMAGE.INVOICE_CHK_DGT)as BILL_NO,
                            (SUBSTR (BC_BILL_IMAGE.INVOICE_NUM, -1, 1) || BC_BILL_IMAGE.INVOICE_CHK_DGT) AS CD,
                            BC_BILL_IMAGE.TARIFF,
                            BC_BILL_IMAGE.BILL_CYCLE_CODE,
                            BC_BILL_IMAGE.METER_COND_KWH,
                            BC_BILL_IMAGE.METER_NUM_KWH,           
                            BC_BILL_IMAGE.CUSTOMER_NUM,
                            BC_BILL_IMAGE.CONS_CHK_DIGIT,
                            (BC_BILL_IMAGE.CUSTOMER_NUM || BC_BILL_IMAGE.CONS_CHK_DIGIT) AS CONSUMER_NUMBER,
                            BC_CUSTOMERS.CUSTOMER_NAME,
                            BC_LOCATION_MASTER.DESCR 
                            FROM EBC.BC_BILL_IMAGE                           
                            INNER JOIN ebc.BC_CUSTOMERS on BC_CUSTOMERS.CUSTOMER_NUM=BC_BILL_IMAGE.CUSTOMER_NUM and BC_BILL_IMAGE.CONS_CHK_DIGIT=BC_CUSTOMERS.CHECK_DIGIT
                            inner join ebc.BC_LOCATION_MASTER on BC_LOCATION_MASTER.LOCATION_CODE=BC_BILL_IMAGE.LOCATION_CODE
                             WHERE (EBC.BC_BILL_IMAGE.CUSTOMER_NUM || CONS_CHK_DIGIT)=:ConsumerNumber AND BC_BILL_IMAGE.BILL_CYCLE_CODE=:BillMonth 
                            ORDER BY  bc_bill_image.BILL_CYCLE_CODE DESC";

            // Any failure, including an unknown location or a connection error, lands in the catch
            // and yields a null stream with no message.
            try
            {
                // The database is chosen per location code, so the same consumer number can match
                // in one location's database and not another's.
                using (OracleConnection conn = new OracleConnection(objCommon.GetConnectionByLocationCode(LocationCode)))
                {
                    using (OracleDataAdapter adapter = new OracleDataAdapter(query, conn))
                    {
                        // Null arguments are bound as empty strings so the parameter always
                        // exists; such a value matches no consumer.
                        adapter.SelectCommand.Parameters.AddWithValue("ConsumerNumber", ConsumerNumber ?? "");
                        adapter.SelectCommand.Parameters.AddWithValue("BillMonth", BillMonth ?? "");
                        adapter.Fill(dt);
                    }
                }

                // Serialisation runs after the connection is closed because Fill has already
                // copied every row into the local table.
                byte[] Result = Encoding.UTF8.GetBytes(DataTableToJSONWithJSONNet(dt));
                WebOperationContext.Current.OutgoingResponse.ContentType = "text/plain";
                MemoryStream memo = new MemoryStream(Result);
                return memo;
            }
            catch(Exception ex)
            {
                // Returning null here means the caller receives no body rather than an error text.
                return null;
            }
            
        }

        /// <summary>
        /// Returns a consumer's bill history with payments as JSON, optionally limited to a cycle
        /// range; either bound may be left empty for an open range.
        /// </summary>
        public Stream GetLedger(string LocationCode, string ConsumerNumber, string FromBillMonth, string ToBillMonth)
        {

            DataTable dt = new DataTable();

            string condition = "";

            // Each optional bound adds both a SQL condition here and a matching parameter below;
            // the two checks must stay identical or the bind names and placeholders fall out of
            // step.
            if (!String.IsNullOrEmpty(FromBillMonth))
            {
                condition = condition + " AND BC_BILL_IMAGE.BILL_CYCLE_CODE >= :FromBillMonth";
            }
            // Codes compare as strings, which orders correctly only while all codes are six digits
            // in yyyyMM form.
            if (!String.IsNullOrEmpty(ToBillMonth))
            {
                condition = condition + " AND BILL_CYCLE_CODE <= :ToBillMonth";
            }

            // Receipts are left-joined excluding type 'CRV', so unpaid bills still appear with a
            // null PAID_AMT, and a bill with two receipts appears twice. Arrear_Bill is TOTAL_BILL
            // minus the summed current charges. Here BILL_NO drops the invoice number's last
            // character, so invoice "12345" with check digit "7" gives BILL_NO "1234" and CD "57".
            string query = @"select 
                            CLS_KWH_SR_RDNG AS OPN_KWH_SR_RDNG,
                            CONS_KWH_SR,
                            (nvl(CURRENT_VAT,0.00)+ nvl(ENG_CHRG_SR,0.00)+nvl(ENG_CHRG_OFPK,0.00)+nvl(ENG_CHRG_PK,0.00)+nvl(MINIMUM_CHRG,0.00)+nvl(SERVICE_CHRG,0.00)+nvl(DEMAND_CHRG,0.00)+nvl(XF_LOSS_CHRG,0.00)+nvl(XF_RENT,0.00)+nvl(PFC_CHARGE,0.00)) As Current_Bill,
                            (TOTAL_BILL-(nvl(CURRENT_VAT,0.00)+ nvl(ENG_CHRG_SR,0.00)+nvl(ENG_CHRG_OFPK,0.00)+nvl(ENG_CHRG_PK,0.00)+nvl(MINIMUM_CHRG,0.00)+nvl(SERVICE_CHRG,0.00)+nvl(DEMAND_CHRG,0.00)+nvl(XF_LOSS_CHRG,0.00)+nvl(XF_RENT,0.00)+nvl(PFC_CHARGE,0.00))) as Arrear_Bill,
                            TOTAL_BILL,
                            (BC_RECEIPT_HDR.RECEIPT_AMT+BC_RECEIPT_HDR.VAT_AMT) as PAID_AMT,
                             BC_RECEIPT_HDR.RECEIPT_DATE,
                            BC_BILL_IMAGE.INVOICE_DATE,
                            BC_BILL_IMAGE.INVOICE_DUE_DATE,
                            to_date( substr(BC_BILL_IMAGE.BILL_CYCLE_CODE,5,2) ||'/' ||  '01' ||  '/' ||  substr(BC_BILL_IMAGE.BILL_CYCLE_CODE,1,4), 'MM/DD/YYYY') as Bill_Month,
                           
                            SUBSTR (BC_BILL_IMAGE.INVOICE_NUM,
                                             1,
                                             (LENGTH (BC_BILL_IMAGE.INVOICE_NUM) - 1))
                                        AS BILL_NO,
                            BC_BILL_IMAGE.TARIFF,
                            BC_BILL_IMAGE.BILL_CYCLE_CODE,
                            BC_BILL_IMAGE.METER_COND_KWH,
                            
                            (SUBSTR (BC_BILL_IMAGE.INVOICE_NUM, -1, 1) || BC_BILL_IMAGE.INVOICE_CHK_DGT) AS CD,
                            BC_BILL_IMAGE.CUSTOMER_NUM,
                            BC_BILL_IMAGE.CONS_CHK_DIGIT,
                            (BC_BILL_IMAGE.CUSTOMER_NUM || BC_BILL_IMAGE.CONS_CHK_DIGIT) AS CONSUMER_NUMBER,
                            BC_CUSTOMERS.CUSTOMER_NAME,
                            BC_LOCATION_MASTER.DESCR 
                            from ebc.bc_bill_image left join BC_RECEIPT_HDR on BC_RECEIPT_HDR.INVOICE_NUM=BC_BILL_IMAGE.INVOICE_NUM  AND BC_RECEIPT_HDR.RECEIPT_TYPE_CODE !='CRV'
                            inner join ebc.BC_CUSTOMERS on BC_CUSTOMERS.CUSTOMER_NUM=BC_BILL_IMAGE.CUSTOMER_NUM and BC_BILL_IMAGE.CONS_CHK_DIGIT=BC_CUSTOMERS.CHECK_DIGIT
                            inner join ebc.BC_LOCATION_MASTER on BC_LOCATION_MASTER.LOCATION_CODE=BC_BILL_IMAGE.LOCATION_CODE
                             WHERE (EBC.BC_BILL_IMAGE.CUSTOMER_NUM || CONS_CHK_DIGIT)=:ConsumerNumber " + condition + @" 
                            ORDER BY  bc_bill_image.BILL_CYCLE_CODE DESC";
            try
            {
                using (OracleConnection conn = new OracleConnection(objCommon.GetConnectionByLocationCode(LocationCode)))
                {
                    using (OracleDataAdapter adapter = new OracleDataAdapter(query, conn))
                    {
                        adapter.SelectCommand.Parameters.AddWithValue("ConsumerNumber", ConsumerNumber ?? "");
                        // The null fallback cannot apply after the emptiness check; only a
                        // non-empty bound gets a parameter, matching the condition text built
                        // above.
                        if (!String.IsNullOrEmpty(FromBillMonth))
                            adapter.SelectCommand.Parameters.AddWithValue("FromBillMonth", FromBillMonth ?? "");
                        if (!String.IsNullOrEmpty(ToBillMonth))
                            adapter.SelectCommand.Parameters.AddWithValue("ToBillMonth", ToBillMonth ?? "");
                        adapter.Fill(dt);
                    }
                }

                // Result rows are ordered by cycle code descending, so the newest bill comes first
                // in the JSON array.
                byte[] Result = Encoding.UTF8.GetBytes(DataTableToJSONWithJSONNet(dt));
                WebOperationContext.Current.OutgoingResponse.ContentType = "text/plain";
                MemoryStream memo = new MemoryStream(Result);
                return memo;
            }
            catch (Exception ex)
            {
                // Same as GetBill: any exception yields a null stream.
                return null;
            }

        }

        /// <summary>
        /// Returns at most one consumer row as JSON, with a STATUS column derived from the meter
        /// rows and the latest bill cycle.
        /// </summary>
        public Stream GetConsumerInfo(string ConsumerNumber)
        {
            // The cut-off is the first day of the month two months back; a request in month 5
            // gives day 1 of month 3, and one in January gives day 1 of the previous November.
            DateTime now = DateTime.Now;
            now = now.AddMonths(-2);
            DateTime firstDay = new DateTime(now.Year, now.Month, 1);
            DataTable dtnew = GetConsumerInfoData(ConsumerNumber);
            // Clone copies only the columns, so the result starts empty and receives just the
            // first row below.
            DataTable dtResult = dtnew.Clone();
            string status = "";
            if (dtnew.Rows.Count > 0)
            {
                // Every row carries the same latest BILL_CYCLE_CODE from the inner query, so row
                // zero is enough; a code that is not six digits makes ParseExact throw.
                DateTime date = DateTime.ParseExact(dtnew.Rows[0]["BILL_CYCLE_CODE"].ToString() + "01", "yyyyMMdd", CultureInfo.InvariantCulture);
                // A permanent disconnection date on any meter row wins over every other status.
                foreach (DataRow dr in dtnew.Rows)
                {
                    if (dr["PERM_DISCON_DATE"].ToString() != "")
                    {
                        status = "Perm. Disc.";
                        break;
                    }
                }
                // Below, a consumer whose latest bill predates the cut-off is classed as prepaid,
                // otherwise postpaid, with a temporary disconnection on any meter refining the
                // postpaid label.
                if (status == "")
                {
                    // Example: cut-off day 1 of month 3; a latest cycle "…02" parses to day 1 of
                    // month 2, which is earlier, so the status is "Pre-paid".
                    if (date < firstDay)
                        status = "Pre-paid";
                    else
                    {
                        status = "Post paid";
                        // Only reached for postpaid consumers; the first meter row with a
                        // temporary disconnection date decides it.
                        foreach (DataRow dr in dtnew.Rows)
                        {
                            if (dr["TEMP_DISCON_DATE"].ToString() != "")
                            {
                                status = "Post paid Temp Disc.";
                                break;
                            }
                        }
                    }
                    // An "HT" usage type forces "Post paid" after the checks above, overriding
                    // both the prepaid and temporary-disconnection labels but never a permanent
                    // disconnection.
                    if (dtnew.Rows[0]["USAGE_TYPE"].ToString() == "HT")
                    {
                        status = "Post paid";
                    }
                }


                // Loop exits after one pass, so only the first meter row, in METER_STATUS order,
                // is stamped and returned.
                foreach (DataRow dr in dtnew.Rows)
                {
                    dr["STATUS"] = status;
                    dtResult.ImportRow(dr);
                    break;
                }
            }

            byte[] Result = Encoding.UTF8.GetBytes(DataTableToJSONWithJSONNet(dtResult));
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/plain";
            MemoryStream memo = new MemoryStream(Result);
            return memo;
        }

        /// <summary>
        /// Tries each active database in configured order and returns the first non-empty result;
        /// if none match, the returned table is empty.
        /// </summary>
        public DataTable GetConsumerInfoData(string ConsumerNumber)
        {
            DataTable dt = new DataTable();

            try
            {
                // Failure to read the database list is rethrown, unlike per-database query
                // failures, which are swallowed.
                DataTable databases = GetActiveDatabase();
                foreach (DataRow dr in databases.Rows)
                {
                    // Connection details come from the configuration row's HOST, PORT,
                    // SERVICE_NAME, USER_ID and PASSWORD columns.
                    string connString = objCommon.CreateConnectionString(dr["HOST"].ToString(), dr["PORT"].ToString(), dr["SERVICE_NAME"].ToString(), dr["USER_ID"].ToString(), dr["PASSWORD"].ToString());

                    #region

                    // The inner query keeps only the newest bill row (ROWNUM=1 after ordering by
                    // cycle descending) joined to the current billing address. The outer join then
                    // yields one row per meter with its disconnection dates. STATUS starts as an
                    // empty column so GetConsumerInfo can fill it.
                    string queryString = @"SELECT C.*,M.PERM_DISCON_DATE, M.TEMP_DISCON_DATE FROM 
                       (SELECT * FROM
                       (select
'' AS STATUS, 
                       C.CUST_ID,
                       (C.CUSTOMER_NUM || C.CHECK_DIGIT) CUSTOMER_NUM,
                       C.CUSTOMER_NAME, 
                       L.DESCR,
                       (CA.ADDR_DESCR1 || ', ' || CA.ADDR_DESCR2 || ', ' || CA.ADDR_DESCR3 || ' ' || CA.CITY|| '-' || CA.PIN_CODE ) Address ,
                       C.CONS_EXTG_NUM,
                       C.LOCATION_CODE,
                       C.START_BILL_CYCLE,
                       C.WALKING_SEQUENCE,
                       SUBSTR(C.AREA_CODE,4,2) BILL_GROUP,
                       SUBSTR(C.AREA_CODE,1,3) BOOK,
                       B.TARIFF,
                       B.BILL_CYCLE_CODE,
                       B.USAGE_TYPE
                       FROM EBC.BC_CUSTOMERS c INNER JOIN
                       EBC.BC_CUSTOMER_ADDR ca ON C.CUST_ID= CA.CUST_ID INNER JOIN 
                       EBC.BC_BILL_IMAGE B ON B.CUST_ID=C.CUST_ID
                       INNER JOIN EBC.BC_LOCATION_MASTER l on C.LOCATION_CODE = L.LOCATION_CODE
                        WHERE  (C.CUSTOMER_NUM || C.CHECK_DIGIT)    =:ConsumerNumber
                       AND CA.ADDR_EXP_DATE is null
                       AND CA.ADDR_TYPE='B'
                       ORDER BY B.BILL_CYCLE_CODE DESC)
                       WHERE ROWNUM=1 ) C INNER JOIN
                       EBC.BC_CUSTOMER_METER M ON C.CUST_ID= M.CUST_ID
                       ORDER BY METER_STATUS";
                    #endregion

                    // A database that is unreachable or lacks the tables is skipped silently, so
                    // the loop moves on to the next one.
                    try
                    {
                        using (OracleConnection conn = new OracleConnection(connString))
                        {
                            using (OracleDataAdapter adapter = new OracleDataAdapter(queryString, conn))
                            {
                                adapter.SelectCommand.Parameters.AddWithValue("ConsumerNumber", ConsumerNumber ?? "");
                                // A fresh table per database keeps rows from an earlier attempt
                                // from mixing into the result.
                                dt= new DataTable();
                                adapter.Fill(dt);
                            }
                        }
                    }
                    catch(Exception e)
                    { }

                    // Stops at the first database with any rows; later databases are not queried
                    // even if they hold the same consumer.
                    if (dt.Rows.Count > 0)
                        break;

                }

            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the exception's stack trace to this method.
                throw ex;
            }

            return dt;
        }

        /// <summary>
        /// Reads the list of databases to search, in ORDER_COL order, from the database named by
        /// the "ebc" configuration entry.
        /// </summary>
        public DataTable GetActiveDatabase()
        {

            // Only rows with ISACTIVE=1 are returned; their order sets the search order in
            // GetConsumerInfoData.
            string queryString = @"SELECT * FROM BC_DATABASE_CONFIG WHERE ISACTIVE=1 ORDER BY ORDER_COL";

            using (OracleConnection conn = new OracleConnection(constr))
            {
                using (OracleDataAdapter adapter = new OracleDataAdapter(queryString, conn))
                {
                    using (DataTable dt = new DataTable())
                    {
                        adapter.Fill(dt);
                        return dt;
                    }

                }
            }

        }

        /// <summary>
        /// Maps a two-character location code to a fixed connection string by exact, case-sensitive
        /// match; unlisted codes, including null, fall to the default branch.
        /// </summary>
        public string GetConnectionString(string Location_Code)
        {
            string connectionString = "";


            // Several codes share one branch through case fall-through, so adding a code to a
            // group means listing it as another case label before that group's assignment.
            switch (Location_Code)
            {
                case "I1":
                case "I2":
                case "I3":
                case "I4":
                case "I5":
                case "I6":
                case "I7":
                case "I8":
                case "I9":
                case "V1":
                case "V5":
                case "V6":
                case "V7":
                case "V8":
                case "V9":
                case "Y1":

                    connectionString = @"DATA SOURCE= (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=192.168.0.5)(PORT=1521))(CONNECT_DATA=(SERVER=dedicated)(SERVICE_NAME=dbrang)));PERSIST SECURITY INFO=True;PASSWORD=<password>;USER ID=ebc;Unicode=True;";
                    break;
                case "Q1":
                case "Q2":
                case "Q3":
                case "Q4":
                case "Q5":
                case "Q6":
                    connectionString = @"DATA SOURCE= (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=192.168.0.5)(PORT=1521))(CONNECT_DATA=(SERVER=dedicated)(SERVICE_NAME=dbbog)));PERSIST SECURITY INFO=True;PASSWORD=<password>;USER ID=ebc;Unicode=True;";
                    break;
                case "B1":
                case "B2":
                case "B5":
                case "B6":
                case "B7":
                case "C1":
                case "C2":
                case "C3":
                case "C6":
                case "C7":
                case "D1":
                case "D2":
                case "D3":
                case "D6":
                case "D7":
                    connectionString = @"DATA SOURCE= (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=192.168.0.5)(PORT=1521))(CONNECT_DATA=(SERVER=dedicated)(SERVICE_NAME=DBCOM)));PERSIST SECURITY INFO=True;PASSWORD=<password>;USER ID=ebc;Unicode=True;";
                    break;
                case "U1":
                case "U3":
                case "U4":
                case "U5":
                case "U7":
                case "V2":
                case "V3":
                case "V4":
                    connectionString = @"DATA SOURCE= (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=192.168.0.5)(PORT=1521))(CONNECT_DATA=(SERVER=dedicated)(SERVICE_NAME=dbdinaj)));PERSIST SECURITY INFO=True;PASSWORD=<password>;USER ID=ebc;Unicode=True;";
                    break;
                case "J6":
                case "J7":
                    connectionString = @"DATA SOURCE= (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=192.168.0.5)(PORT=1521))(CONNECT_DATA=(SERVER=dedicated)(SERVICE_NAME=dbjam)));PERSIST SECURITY INFO=True;PASSWORD=<password>;USER ID=ebc;Unicode=True;";
                    break;
                case "K1":
                case "K2":
                case "K3":
                case "K4":
                case "K5":
                    connectionString = @"DATA SOURCE= (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=192.168.0.5)(PORT=1521))(CONNECT_DATA=(SERVER=dedicated)(SERVICE_NAME=dbkishor)));PERSIST SECURITY INFO=True;PASSWORD=<password>;USER ID=ebc;Unicode=True;";
                    break;
                case "H4":
                case "H5":
                case "H6":
                    connectionString = @"DATA SOURCE= (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=192.168.0.5)(PORT=1521))(CONNECT_DATA=(SERVER=dedicated)(SERVICE_NAME=DBMOULVI)));PERSIST SECURITY INFO=True;PASSWORD=<password>;USER ID=ebc;Unicode=True;";
                    break;
                case "J1":
                case "J2":
                case "J3":
                case "J4":
                case "J5":
                case "K6":
                case "K7":
                case "K8":
                case "M1":
                case "M2":
                case "M3":
                case "M4":
                case "M5":
                case "M6":
                case "M7":
                case "M8":
                case "M9":
                    connectionString = @"DATA SOURCE= (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=192.168.0.5)(PORT=1521))(CONNECT_DATA=(SERVER=dedicated)(SERVICE_NAME=dbmymen)));PERSIST SECURITY INFO=True;PASSWORD=<password>;USER ID=ebc;Unicode=True;";
                    break;
                case "L4":
                case "L5":
                case "L6":
                case "L7":
                    connectionString = @"DATA SOURCE= (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=192.168.0.5)(PORT=1521))(CONNECT_DATA=(SERVER=dedicated)(SERVICE_NAME=dbpab)));PERSIST SECURITY INFO=True;PASSWORD=<password>;USER ID=ebc;Unicode=True;";
                    break;
                case "G1":
                case "G2":
                case "G5":
                case "G6":
                case "G7":
                case "H1":
                case "H2":
                case "H3":
                case "H7":
                    connectionString = @"DATA SOURCE= (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=192.168.0.5)(PORT=1521))(CONNECT_DATA=(SERVER=dedicated)(SERVICE_NAME=dbsyl)));PERSIST SECURITY INFO=True;PASSWORD=<password>;USER ID=ebc;Unicode=True;";
                    break;
                case "T1":
                case "T2":
                case "T3":
                case "T4":
                case "T5":
                case "T6":
                    connectionString = @"DATA SOURCE= (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=192.168.0.5)(PORT=1521))(CONNECT_DATA=(SERVER=dedicated)(SERVICE_NAME=dbtang)));PERSIST SECURITY INFO=True;PASSWORD=<password>;USER ID=ebc;Unicode=True;";
                    break;
                case "E1":
                case "E2":
                case "E3":
                case "E4":
                case "E5":
                case "E6":
                case "N1":
                case "N2":
                case "N3":
                case "N4":
                case "R1":
                case "R2":
                case "R3":
                case "R4":
                case "R5":
                case "R6":
                case "R7":
                case "R8":
                case "R9":
                case "S1":
                case "S2":
                case "S3":
                case "S4":
                case "S5":
                case "S6":
                case "S7":
                case "S8":
                case "S9":
                case "W1":
                case "W2":
                case "W3":
                case "W4":
                case "W5":
                case "W6":
                case "GM":
                case "RD":
                case "RM":
                    connectionString = @"DATA SOURCE= (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=192.168.0.5)(PORT=1521))(CONNECT_DATA=(SERVER=dedicated)(SERVICE_NAME=dbctgg)));PERSIST SECURITY INFO=True;PASSWORD=<password>;USER ID=ebc;Unicode=True;";
                    break;
                case "L3":
                case "Q7":
                case "L1":
                    connectionString = @"DATA SOURCE= (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=192.168.0.5)(PORT=1521))(CONNECT_DATA=(SERVER=dedicated)(SERVICE_NAME=DBNAU)));PERSIST SECURITY INFO=True;PASSWORD=<password>;USER ID=ebc;Unicode=True;";
                    break;
                // Any code not listed, and a null code, gets the default local connection string
                // instead of an error.
                default:
                    connectionString = @"DATA SOURCE= (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=localhost)(PORT=1521))(CONNECT_DATA=(SERVER=dedicated)(SERVICE_NAME=ORCL)));PERSIST SECURITY INFO=True;PASSWORD=<password>;USER ID=EBCWEB;Unicode=True;";
                    break;

            }
            return connectionString;
        }


        /// <summary>
        /// Builds the SMS payment reply: the bill lines from PaymentMessage followed by the paid
        /// amount for each matching receipt.
        /// </summary>
        protected string GetPaymentInfo(string Location_Code, string ConsumerNO, string BillMonth)
        {
            string Sendmessage = "";
            // An empty bill message is the signal that no bill exists for that consumer and cycle.
            Sendmessage = PaymentMessage(Location_Code, ConsumerNO, BillMonth);

            if (Sendmessage.Length == 0)
                return "Dear Consumer,\nNo bill information was found.\nThanks\nDRAVABEX";
            else
            {
                // Keeps only the first seven characters to match the receipt table's CUST_NUM; a
                // consumer number shorter than seven characters throws ArgumentOutOfRangeException
                // here.
                ConsumerNO = ConsumerNO.Substring(0, 7);

                // Inner joins mean a bill with no receipt returns no row. ArrearAmount is
                // TOTAL_BILL minus receipt plus VAT, e.g. 1500 total and 1200 + 60 paid gives 240.
                string query = @" SELECT BC_BILL_IMAGE.*,BC_CUSTOMERS.CUSTOMER_NAME,(BC_RECEIPT_HDR.RECEIPT_AMT + BC_RECEIPT_HDR.VAT_AMT) as PaidAmount, (BC_BILL_IMAGE.TOTAL_BILL - (BC_RECEIPT_HDR.RECEIPT_AMT + BC_RECEIPT_HDR.VAT_AMT)) as ArrearAmount 
                             FROM ebc.BC_BILL_IMAGE 
                             INNER JOIN EBC.BC_RECEIPT_HDR ON BC_RECEIPT_HDR.INVOICE_NUM=BC_BILL_IMAGE.INVOICE_NUM
                             INNER JOIN ebc.BC_CUSTOMERS ON BC_CUSTOMERS.CUSTOMER_NUM =BC_BILL_IMAGE.CUSTOMER_NUM
                                       WHERE BC_RECEIPT_HDR.CUST_NUM=:ConsumerNO AND BC_BILL_IMAGE.BILL_CYCLE_CODE=:BillMonth";
                DataTable dt = new DataTable();

                using (OracleConnection conn = new OracleConnection(objCommon.GetConnectionByLocationCode(Location_Code)))
                {
                    using (OracleDataAdapter adapter = new OracleDataAdapter(query, conn))
                    {
                        adapter.SelectCommand.Parameters.AddWithValue("ConsumerNO", ConsumerNO ?? "");
                        adapter.SelectCommand.Parameters.AddWithValue("BillMonth", BillMonth ?? "");
                        adapter.Fill(dt);
                    }
                }

                // One "paid amount" line is appended per receipt row, so two receipts for the
                // cycle give two lines, each with its own sign-off.
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        string billmonth = dr["BILL_CYCLE_CODE"].ToString().Substring(4, 2);
                        string year = dr["BILL_CYCLE_CODE"].ToString().Substring(2, 2);
                        int mon = Int32.Parse(billmonth);
                        // The amount is the receipt amount plus VAT, printed in its default string
                        // form followed by "tk.".
                        Sendmessage = Sendmessage + "Your paid amount is " + dr["PaidAmount"].ToString() + "tk.\nThanks\nDRAVABEX";
                    }
                }
                else
                {
                    // Bill text is still included before this line, because Sendmessage already
                    // holds PaymentMessage's output.
                    Sendmessage += "You have no Payment in this month.\nThanks\nDRAVABEX";
                }
                return Sendmessage;
            }


        }
        /// <summary>
        /// Builds the SMS bill reply for one consumer and cycle, one paragraph per matching bill
        /// row.
        /// </summary>
        protected string GetBillInfo(string Location_Code, string ConsumerNO, string BillMonth)
        {
            string Sendmessage = "";

            // Customers are joined on CUSTOMER_NUM alone, so a number shared by several customer
            // rows repeats the bill once per customer.
            string query = @"SELECT BC_BILL_IMAGE.*,BC_CUSTOMERS.CUSTOMER_NAME  FROM ebc.BC_BILL_IMAGE INNER JOIN ebc.BC_CUSTOMERS ON BC_CUSTOMERS.CUSTOMER_NUM =BC_BILL_IMAGE.CUSTOMER_NUM
                                       WHERE (EBC.BC_BILL_IMAGE.CUSTOMER_NUM || CONS_CHK_DIGIT)=:ConsumerNO AND BC_BILL_IMAGE.BILL_CYCLE_CODE=:BillMonth";
            DataTable dt = new DataTable();

            using (OracleConnection conn = new OracleConnection(objCommon.GetConnectionByLocationCode(Location_Code)))
            {
                using (OracleDataAdapter adapter = new OracleDataAdapter(query, conn))
                {
                    adapter.SelectCommand.Parameters.AddWithValue("ConsumerNO", ConsumerNO ?? "");
                    adapter.SelectCommand.Parameters.AddWithValue("BillMonth", BillMonth ?? "");
                    adapter.Fill(dt);
                }
            }

            // Rows are concatenated, so multiple matches produce several greetings in one reply.
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // For cycle "202303", characters 5–6 give month "03" and characters 3–4 give
                    // year "23".
                    string billmonth = dr["BILL_CYCLE_CODE"].ToString().Substring(4, 2);
                    string year = dr["BILL_CYCLE_CODE"].ToString().Substring(2, 2);
                    int mon = Int32.Parse(billmonth);
                    // Using the example above, mon is 3, Monthlist[2] is "Mar", and the text reads
                    // "… for Mar-23 is <TOTAL_BILL>tk.".
                    Sendmessage = Sendmessage + "Dear " + dr["CUSTOMER_NAME"].ToString() + ",\nYour bill amount for " + Monthlist[mon - 1] + "-" + year + " is " + dr["TOTAL_BILL"].ToString() + "tk.\nThanks\nDRAVABEX";
                }
            }
            else
            {
                // Empty result: a fixed not-found message is returned instead of an empty string.
                Sendmessage += "Dear Consumer,\nNo bill information was found.\nThanks\nDRAVABEX";
            }
            return Sendmessage;
        }

        /// <summary>
        /// Converts "MON-YY" into a yyyyMM cycle code, e.g. "MAR-23" becomes "20" + "23" + "03" =
        /// "202303".
        /// </summary>
        protected string GetBillMonth(string BillMonth)
        {
            //using yyyymm
            string[] temp = BillMonth.Split('-');
            // Stays empty for an unrecognised month word, giving just "20" plus the year, e.g.
            // "XYZ-23" yields "2023", which matches no cycle.
            string month = "";
            // Month words are matched in upper case, which holds because GetBillInformation
            // upper-cases the whole SMS first.
            switch (temp[0])
            {
                case "JAN":
                    month = month + "01";
                    break;
                case "FEB":
                    month = month + "02";
                    break;
                case "MAR":
                    month = month + "03";
                    break;
                case "APR":
                    month = month + "04";
                    break;
                case "MAY":
                    month = month + "05";
                    break;
                case "JUN":
                    month = month + "06";
                    break;
                case "JUL":
                    month = month + "07";
                    break;
                case "AUG":
                    month = month + "08";
                    break;
                case "SEP":
                    month = month + "09";
                    break;
                case "OCT":
                    month = month + "10";
                    break;
                case "NOV":
                    month = month + "11";
                    break;
                case "DEC":
                    month = month + "12";
                    break;
            }
            // The year part is taken as given, so "MAR-2023" would produce "20202303".
            return "20" + temp[1] + month;
        }


        /// <summary>
        /// Returns the bill lines for a consumer and cycle without a sign-off, or an empty string
        /// when no bill matches; GetPaymentInfo relies on that empty result.
        /// </summary>
        protected string PaymentMessage(string Location_Code, string ConsumerNO, string BillMonth)
        {
            string Sendmessage = "";
            // Same query as GetBillInfo, matching on customer number plus check digit, unlike the
            // seven-character receipt match in GetPaymentInfo.
            string query = @"SELECT BC_BILL_IMAGE.*,BC_CUSTOMERS.CUSTOMER_NAME  FROM ebc.BC_BILL_IMAGE INNER JOIN ebc.BC_CUSTOMERS ON BC_CUSTOMERS.CUSTOMER_NUM =BC_BILL_IMAGE.CUSTOMER_NUM
                                       WHERE (EBC.BC_BILL_IMAGE.CUSTOMER_NUM || CONS_CHK_DIGIT)=:ConsumerNO AND BC_BILL_IMAGE.BILL_CYCLE_CODE=:BillMonth";
            DataTable dt = new DataTable();

            using (OracleConnection conn = new OracleConnection(objCommon.GetConnectionByLocationCode(Location_Code)))
            {
                using (OracleDataAdapter adapter = new OracleDataAdapter(query, conn))
                {
                    adapter.SelectCommand.Parameters.AddWithValue("ConsumerNO", ConsumerNO ?? "");
                    adapter.SelectCommand.Parameters.AddWithValue("BillMonth", BillMonth ?? "");
                    adapter.Fill(dt);
                }
            }

            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    string billmonth = dr["BILL_CYCLE_CODE"].ToString().Substring(4, 2);
                    string year = dr["BILL_CYCLE_CODE"].ToString().Substring(2, 2);
                    int mon = Int32.Parse(billmonth);
                    // Ends with a newline and no sign-off so the payment lines appended by
                    // GetPaymentInfo follow directly.
                    Sendmessage = Sendmessage + "Dear " + dr["CUSTOMER_NAME"].ToString() + ",\nYour bill amount for " + Monthlist[mon - 1] + "-" + year + " is " + dr["TOTAL_BILL"].ToString() + "tk.\n";
                }
            }
            // Empty when no rows matched; no not-found text is added here.
            return Sendmessage;
        }


        /// <summary>
        /// Newtonsoft serialises a DataTable as an array of objects keyed by column name, with an
        /// empty table giving "[]".
        /// </summary>
        public string DataTableToJSONWithJSONNet(DataTable table)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(table);
        }

        /// <summary>
        /// Maps rows shaped like GetLedger's output into BillModel objects, reading CURRENT_BILL,
        /// ARREAR_BILL, PAID_AMT and RECEIPT_DATE.
        /// </summary>
        public List<BillModel> GetBillList(DataTable dt)
        {
            // Numeric fields go through ToString and Convert, so a null column becomes "" and
            // throws a FormatException. PAID_AMT and RECEIPT_DATE stay strings, so unpaid rows map
            // to "" instead of failing.
            List<BillModel> items = dt.Rows.Cast<DataRow>().Select(dr => new BillModel
            {
                ConsumerNo = Convert.ToInt32(dr["CONSUMER_NUMBER"]),
                ConsumerName = dr["CUSTOMER_NAME"].ToString(),
                Location = dr["DESCR"].ToString(),
                Tarrif = dr["TARIFF"].ToString(),
                BillMonth = Convert.ToDateTime(dr["BILL_MONTH"].ToString()),
                BillNo = Convert.ToInt32(dr["BILL_NO"].ToString()),
                CD = Convert.ToInt32(dr["CD"].ToString()),
                MeterCon = Convert.ToInt32(dr["METER_COND_KWH"].ToString()),
                Reading = Convert.ToDouble(dr["OPN_KWH_SR_RDNG"].ToString()),
                Consumption = Convert.ToDouble(dr["CONS_KWH_SR"].ToString()),
                CurrentBill = Convert.ToDouble(dr["CURRENT_BILL"].ToString()),
                ArrearBill = Convert.ToDouble(dr["ARREAR_BILL"].ToString()),
                TotalBill = Convert.ToDouble(dr["TOTAL_BILL"].ToString()),
                DueDate = dr["INVOICE_DUE_DATE"].ToString(),
                Paid = dr["PAID_AMT"].ToString(),
                PayDate= dr["RECEIPT_DATE"].ToString()
            }).ToList();

            return items;
        }

        /// <summary>
        /// Builds one dictionary per row, keyed by column name in column order, and serialises the
        /// list as a JSON array.
        /// </summary>
        public string DataTableToJSONWithJavaScriptSerializer(DataTable table)
        {
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            foreach (DataRow row in table.Rows)
            {
                childRow = new Dictionary<string, object>();
                foreach (DataColumn col in table.Columns)
                {
                    // Values are added as stored, so numbers stay numbers, unlike the
                    // StringBuilder variant below, which turns every value into a string.
                    childRow.Add(col.ColumnName, row[col]);
                }
                parentRow.Add(childRow);
            }
            // An empty table serialises to "[]".
            return jsSerializer.Serialize(parentRow);
        }

        /// <summary>
        /// Hand-builds a JSON array in which every value is the JSON-quoted ToString of the cell,
        /// so numbers appear as strings and nulls as "".
        /// </summary>
        public string DataTableToJSONWithStringBuilder(DataTable table)
        {
            var JSONString = new StringBuilder();
            // With no rows nothing is appended, so the result is an empty string rather than "[]".
            if (table.Rows.Count > 0)
            {
                JSONString.Append("[");
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    JSONString.Append("{");
                    for (int j = 0; j < table.Columns.Count; j++)
                    {
                        // Every column but the last is followed by a comma; the last closes the
                        // object without one.
                        if (j < table.Columns.Count - 1)
                        {
                            // Only the value is escaped through JsonConvert.ToString; the column
                            // name is written between quotes as is.
                            JSONString.Append("\"" + table.Columns[j].ColumnName + "\":" + Newtonsoft.Json.JsonConvert.ToString(table.Rows[i][j].ToString()) + ",");
                        }
                        else if (j == table.Columns.Count - 1)
                        {
                            JSONString.Append("\"" + table.Columns[j].ColumnName + "\":" + Newtonsoft.Json.JsonConvert.ToString(table.Rows[i][j].ToString()));
                        }
                    }

                    // The closing brace of the final row gets no trailing comma, keeping the array
                    // valid.
                    if (i == table.Rows.Count - 1)
                    {
                        JSONString.Append("}");
                    }
                    else
                    {
                        JSONString.Append("},");
                    }
                }
                JSONString.Append("]");
            }
            // For two rows with columns A and B this yields [{"A":"1","B":"x"},{"A":"2","B":"y"}].
            return JSONString.ToString();
        }
    }
}
