using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net;
using System.ServiceModel.Web;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using WebApplication1.Host;
using WebApplication1.Model;
using Xunit;

namespace WebApplication1.Tests
{
    /// <summary>
    /// Service1 served over HTTP by the host's own start, on the sample rows that db/build.sh
    /// puts in the stand-in's data folder.
    /// </summary>
    public class HostFixture : IDisposable
    {
        /// <summary>
        /// The field initializer opens the host when xUnit constructs the fixture. Its URL must
        /// match the base that Get prefixes, or every request misses the service.
        /// </summary>
        readonly WebServiceHost host = Program.Start("http://127.0.0.1:8091/Service1.svc");

        public void Dispose()
        {
            // Closing releases the port, so a later test run can bind it again.
            host.Close();
        }
    }

    public class ServiceTests : IClassFixture<HostFixture>
    {
        static string Get(string pathAndQuery)
        {
            using (WebClient client = new WebClient())
            {
                // DownloadString throws on a non-success HTTP status, so a service fault fails the
                // test instead of coming back as text to compare.
                return client.DownloadString("http://127.0.0.1:8091/Service1.svc/" + pathAndQuery);
            }
        }

        static DataTable Rows(string pathAndQuery)
        {
            // Json.NET's DataTable converter takes each column's type from the values it reads.
            // Fractional numbers come back as double, which is why the asserts compare with
            // literals such as 1234.5.
            return JsonConvert.DeserializeObject<DataTable>(Get(pathAndQuery));
        }

        static string Sms(string body)
        {
            // EscapeDataString turns the spaces into %20, so the whole body arrives as the single
            // SmsBody value. The mobile number is always the same.
            return Get("GetBillInformation?Mobile=01700000000&SmsBody=" + Uri.EscapeDataString(body));
        }

        [Fact]
        public void ServiceTestAnswers()
        {
            Assert.Equal("Service testing is successfull.", Get("ServiceTest?Mobile=01700000000&SmsBody=test"));
        }

        [Fact]
        public void SmsOfAnotherFormIsRefused()
        {
            // Three rejected shapes: no month at all, a letter other than B or P, and a month with
            // no year.
            Assert.StartsWith("Dear User\n Incorrect formate.", Sms("RP WELROBEX B I1 10000015"));
            Assert.StartsWith("Dear User\n Incorrect formate.", Sms("RP WELROBEX X I1 10000015 SEP-26"));
            Assert.StartsWith("Dear User\n Incorrect formate.", Sms("RP WELROBEX B I1 10000015 SEP"));
        }

        [Fact]
        public void SmsBillEnquiry()
        {
            Assert.Equal("Dear Rahima Begum,\nYour bill amount for Nov-26 is 1234.5tk.\nThanks\nDRAVABEX", Sms("RP WELROBEX B I1 10000023 NOV-26"));
        }

        [Fact]
        public void SmsPaymentEnquiry()
        {
            // The lower-case body gets the same reply form as an upper-case one. The month is
            // echoed in title case, so sep-26 becomes Sep-26.
            Assert.Equal("Dear Abdul Karim,\nYour bill amount for Sep-26 is 1144.75tk.\nYour paid amount is 1144.75tk.\nThanks\nDRAVABEX", Sms("rp welrobex p i1 10000015 sep-26"));
            Assert.Equal("Dear Abdul Karim,\nYour bill amount for Nov-26 is 2326.5tk.\nYou have no Payment in this month.\nThanks\nDRAVABEX", Sms("RP WELROBEX P I1 10000015 NOV-26"));
        }

        [Fact]
        public void SmsWithoutBill()
        {
            Assert.Equal("Dear Consumer,\nNo bill information was found.\nThanks\nDRAVABEX", Sms("RP WELROBEX P I1 10000015 JAN-26"));
        }

        [Fact]
        public void GetBillAnswersTheMonthsBill()
        {
            DataTable bill = Rows("GetBill?LocationCode=i1&ConsumerNumber=10000023&BillMonth=202611");
            Assert.Equal(1, bill.Rows.Count);
            Assert.Equal("Rahima Begum", bill.Rows[0]["CUSTOMER_NAME"]);
            Assert.Equal(1234.5, bill.Rows[0]["TOTAL_BILL"]);
            Assert.Equal(1234.5, bill.Rows[0]["BILL_MONTH_TOT"]);
            // An unknown location code yields the JSON literal null, not an empty array.
            Assert.Equal("null", Get("GetBill?LocationCode=ZZ&ConsumerNumber=10000023&BillMonth=202611"));
        }

        [Fact]
        public void GetLedgerAnswersBillsWithinTheBounds()
        {
            // Empty bounds and absent bounds both give all three cycles, newest first.
            Assert.Equal(new[] { "202611", "202610", "202609" }, Cycles(Rows("GetLedger?LocationCode=I1&ConsumerNumber=10000015&FromBillMonth=&ToBillMonth=")));
            Assert.Equal(new[] { "202611", "202610", "202609" }, Cycles(Rows("GetLedger?LocationCode=I1&ConsumerNumber=10000015")));
            Assert.Equal(new[] { "202611", "202610" }, Cycles(Rows("GetLedger?LocationCode=I1&ConsumerNumber=10000015&FromBillMonth=202610")));
            DataTable ledger = Rows("GetLedger?LocationCode=I1&ConsumerNumber=10000015&FromBillMonth=202609&ToBillMonth=202610");
            Assert.Equal(new[] { "202610", "202609" }, Cycles(ledger));
            // The 'CRV' receipt of 202610 is no payment.
            Assert.Equal("", ledger.Rows[0]["PAID_AMT"].ToString());
            Assert.Equal(1144.75, Convert.ToDouble(ledger.Rows[1]["PAID_AMT"]));
        }

        static string[] Cycles(DataTable ledger)
        {
            List<string> cycles = new List<string>();
            foreach (DataRow row in ledger.Rows)
            {
                cycles.Add(row["BILL_CYCLE_CODE"].ToString());
            }
            return cycles.ToArray();
        }

        [Fact]
        public void GetConsumerInfoSearchesTheActiveDatabases()
        {
            DataTable info = Rows("GetConsumerInfo?ConsumerNumber=20000013");
            Assert.Equal(1, info.Rows.Count);
            Assert.Equal("Selim Reza", info.Rows[0]["CUSTOMER_NAME"]);
            Assert.Equal("Holding 45, Sherpur Road, Malotinagar Bogura-5800", info.Rows[0]["ADDRESS"]);
            Assert.Equal("202611", info.Rows[0]["BILL_CYCLE_CODE"]);
            Assert.Equal("[]", Get("GetConsumerInfo?ConsumerNumber=99999999"));
        }

        [Fact]
        public void GetConsumerInfoStatusRules()
        {
            // The cycles are taken from the clock, so the expected statuses hold on any run date.
            // For example, consumer 902 billed three months back as LT is Pre-paid, while 903
            // billed two months back is Post paid.
            string now = DateTime.Now.ToString("yyyyMM");
            string twoMonthsBack = DateTime.Now.AddMonths(-2).ToString("yyyyMM");
            string threeMonthsBack = DateTime.Now.AddMonths(-3).ToString("yyyyMM");
            // Builds the path the same way OracleConnection does: the program folder, then
            // OracleDataFolder, then the service's file name.
            string database = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["OracleDataFolder"], "bogura.db");
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + database))
            {
                connection.Open();
                try
                {
                    AddConsumer(connection, 901, now, "LT", "2026-01-01", null);
                    AddConsumer(connection, 902, threeMonthsBack, "LT", null, null);
                    AddConsumer(connection, 903, twoMonthsBack, "LT", null, null);
                    AddConsumer(connection, 904, now, "LT", null, "2026-01-01");
                    AddConsumer(connection, 905, threeMonthsBack, "HT", null, null);
                    Assert.Equal("Perm. Disc.", Status(901));
                    Assert.Equal("Pre-paid", Status(902));
                    Assert.Equal("Post paid", Status(903));
                    Assert.Equal("Post paid Temp Disc.", Status(904));
                    Assert.Equal("Post paid", Status(905));
                }
                finally
                {
                    // The cleanup runs even when an assert fails. It deletes every CUST_ID above
                    // 900, so the next run starts from the sample rows alone.
                    foreach (string table in new[] { "BC_CUSTOMERS", "BC_CUSTOMER_ADDR", "BC_CUSTOMER_METER", "BC_BILL_IMAGE" })
                    {
                        Execute(connection, "DELETE FROM " + table + " WHERE CUST_ID > ?", 900);
                    }
                }
            }
        }

        static void AddConsumer(SqliteConnection connection, int id, string cycle, string usageType, string permanentDisconnection, string temporaryDisconnection)
        {
            // CUSTOMER_NUM equals the id and CHECK_DIGIT is '1', so Status asks for the id
            // followed by 1. For example, 901 is looked up as 9011.
            Execute(connection, "INSERT INTO BC_CUSTOMERS (CUST_ID, CUSTOMER_NUM, CHECK_DIGIT, LOCATION_CODE) VALUES (?, ?, '1', 'Q1')", id, id);
            Execute(connection, "INSERT INTO BC_CUSTOMER_ADDR (CUST_ID, ADDR_TYPE) VALUES (?, 'B')", id);
            Execute(connection, "INSERT INTO BC_CUSTOMER_METER (CUST_ID, PERM_DISCON_DATE, TEMP_DISCON_DATE) VALUES (?, ?, ?)", id, permanentDisconnection, temporaryDisconnection);
            Execute(connection, "INSERT INTO BC_BILL_IMAGE (CUST_ID, BILL_CYCLE_CODE, USAGE_TYPE) VALUES (?, ?, ?)", id, cycle, usageType);
        }

        static void Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                foreach (object value in values)
                {
                    // The parameters carry no names, so they bind to the ? marks in the order
                    // given.
                    command.Parameters.Add(new SqliteParameter { Value = value });
                }
                command.ExecuteNonQuery();
            }
        }

        static string Status(int id)
        {
            DataTable info = Rows("GetConsumerInfo?ConsumerNumber=" + id + "1");
            // Reads the first row only. If the service returns no row, the indexer throws and the
            // test fails.
            return info.Rows[0]["STATUS"].ToString();
        }

        [Fact]
        public void PublicHelpersRenderLedgerRows()
        {
            DataTable ledger = Rows("GetLedger?LocationCode=I1&ConsumerNumber=10000015");
            Service1 service = new Service1();
            Assert.Contains("\"TOTAL_BILL\":2326.5", service.DataTableToJSONWithJSONNet(ledger));
            Assert.Contains("\"TOTAL_BILL\":2326.5", service.DataTableToJSONWithJavaScriptSerializer(ledger));
            // The StringBuilder form writes every value as a quoted string, so the reading 15640
            // appears as "15640" even though the JSON.NET form keeps numbers bare.
            Assert.StartsWith("[{\"OPN_KWH_SR_RDNG\":\"15640\",", service.DataTableToJSONWithStringBuilder(ledger));
            List<BillModel> bills = service.GetBillList(ledger);
            Assert.Equal(3, bills.Count);
            Assert.Equal(10000015, bills[0].ConsumerNo);
            // The cycle code 202611 of the newest ledger row becomes the first day of that month.
            Assert.Equal(new DateTime(2026, 11, 1), bills[0].BillMonth);
            Assert.Equal(510003, bills[0].BillNo);
            Assert.Equal(31, bills[0].CD);
            Assert.Equal(1182, bills[0].ArrearBill);
            // bills[2] is the oldest cycle, 202609, the only one with a payment. Paid holds the
            // amount as text.
            Assert.Equal("1144.75", bills[2].Paid);
        }
    }
}
