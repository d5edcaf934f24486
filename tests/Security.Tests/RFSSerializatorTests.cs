/*
 * Checks RFSSerializator's conversions between document, guarantee and response rows and their
 * byte forms by round trips: a row is serialized, read back and compared field by field.
 * NewDocument fills one tblDocuments row of a DataSetRFS with fixed values that two tests reuse.
 * Each test also feeds one invalid input and checks that the result is null and that the out
 * message carries the expected text.
 */
using System;
using System.Data;
using System.Text;
using RFSSerializator;
using Xunit;

namespace Security.Tests
{
    public class RFSSerializatorTests
    {
        /// <summary>
        /// Both signer ids and all three byte fields are filled, so GetBytesFromDocument succeeds
        /// until a test clears one of them. The row is added to the table before it is returned.
        /// </summary>
        private static DataRow NewDocument(DataSetRFS ds)
        {
            DataRow dtr = ds.tblDocuments.NewRow();
            dtr["DocumentID"] = 15;
            dtr["ClientDocID"] = 7;
            dtr["DocumentStateID"] = 6;
            dtr["IsClientDoc"] = true;
            dtr["DocumentNum"] = "Пд-12";
            dtr["RawData"] = new byte[] { 1, 2, 3 };
            dtr["SignArmID1"] = "ARM1";
            dtr["RawSign1"] = new byte[] { 4, 5 };
            dtr["SignArmID2"] = "ARM2";
            dtr["RawSign2"] = new byte[] { 6 };
            dtr["ModifyDate"] = new DateTime(2026, 12, 1, 10, 30, 0);
            ds.tblDocuments.Rows.Add(dtr);
            return dtr;
        }

        [Fact]
        public void DocumentRequestCarriesEveryField()
        {
            DataRow dtr = NewDocument(new DataSetRFS());
            string strMsg;
            // The request's document id comes from the first argument, 33, not from the row's
            // DocumentID of 15. strMsg is reused for both calls and is checked after Deserialize.
            RFSSendDocRequest req = RFSSendDocRequest.Deserialize(Serializator.GetBytesFromDocument(33, dtr, out strMsg), out strMsg);
            Assert.Equal(string.Empty, strMsg);
            Assert.Equal(33, req.nDocumentID);
            Assert.Equal(new byte[] { 1, 2, 3 }, req.rawData);
            Assert.Equal("ARM1", req.strSignArmID1);
            Assert.Equal(new byte[] { 4, 5 }, req.rawSign1);
            Assert.Equal("ARM2", req.strSignArmID2);
            Assert.Equal(new byte[] { 6 }, req.rawSign2);

            // A missing second signature makes serialization return null with a message naming
            // signature 2, instead of producing a request without it.
            dtr["RawSign2"] = DBNull.Value;
            Assert.Null(Serializator.GetBytesFromDocument(33, dtr, out strMsg));
            Assert.Equal("Serializator.GetBytesFromDocument : Відсутній Підпис 2.", strMsg);
        }

        [Fact]
        public void DocumentResponseRoundTripReadsNullIdsAsMinusOne()
        {
            // A hand-built table stands in for the response row, with its columns added in the
            // order that the Rows.Add values follow.
            DataTable dt = new DataTable();
            foreach (string strCol in new[] { "DocResponseID", "DocumentID", "ClientDocID", "DocumentStateID", "ClientID" })
                dt.Columns.Add(strCol, typeof(int));
            dt.Columns.Add("IsReceived", typeof(bool));
            dt.Columns.Add("ModifyDate", typeof(DateTime));
            foreach (string strCol in new[] { "DocumentNum", "BrokerID", "Edrpou", "ReceiveMsg" })
                dt.Columns.Add(strCol, typeof(string));
            DateTime dtModify = new DateTime(2026, 11, 30, 8, 0, 0);
            // Values follow column order: DocResponseID 3, DocumentID 15, ClientDocID null,
            // DocumentStateID 2 and ClientID 9, then IsReceived, ModifyDate and the four strings.
            dt.Rows.Add(3, 15, DBNull.Value, 2, 9, true, dtModify, "Пд-12", "B1", "12345678", "прийнято");

            string strMsg;
            RFSSendDocResponse resp = RFSSendDocResponse.Deserialize(RFSSendDocResponse.Serialize(dt.Rows[0], out strMsg), out strMsg);
            Assert.Equal(string.Empty, strMsg);
            Assert.Equal(3, resp.nDocResponseID);
            Assert.Equal(15, resp.nDocumentID);
            // ClientDocID was DBNull and comes back as -1 after the round trip.
            Assert.Equal(-1, resp.nClientDocID);
            Assert.Equal(2, resp.nDocumentStateID);
            // The row's ClientID, BrokerID and Edrpou reappear as the payer fields of the
            // response.
            Assert.Equal(9, resp.nPayerClientID);
            Assert.True(resp.bIsReceived);
            Assert.Equal(dtModify, resp.dtModifyDate);
            Assert.Equal("Пд-12", resp.strDocumentNum);
            Assert.Equal("B1", resp.strPayerBrokerID);
            Assert.Equal("12345678", resp.strPayerEdrpou);
            Assert.Equal("прийнято", resp.strReceiveMsg);

            // A single byte does not deserialize, so the result is null and the message starts
            // with the method's own name.
            Assert.Null(RFSSendDocResponse.Deserialize(new byte[] { 1 }, out strMsg));
            Assert.StartsWith("RFSSendDocResponse.Deserialize : ", strMsg);
        }

        [Fact]
        public void DocumentAndGuaranteeXmlRoundTrip()
        {
            DataSetRFS ds = new DataSetRFS();
            string strMsg;
            // The document row goes to its serialized form and back into a new row. The checked
            // fields cover an int, a string, a byte array and a date.
            DataRow doc = Serializator.DeserializeDocument(Serializator.SerializeDocument(NewDocument(ds), out strMsg), out strMsg);
            Assert.Equal(string.Empty, strMsg);
            Assert.Equal(15, doc["DocumentID"]);
            Assert.Equal("Пд-12", doc["DocumentNum"]);
            Assert.Equal(new byte[] { 4, 5 }, (byte[])doc["RawSign1"]);
            Assert.Equal(new DateTime(2026, 12, 1, 10, 30, 0), doc["ModifyDate"]);

            DataRow grt = ds.tblGuaranteeRequest.NewRow();
            // GuaranteeID -1 must come back unchanged, and the sum 1250.07 must return as the same
            // decimal without rounding.
            grt["GuaranteeID"] = -1;
            grt["ClientID"] = 4;
            grt["Edrpou"] = "12345678";
            grt["GuarantSum"] = 1250.07m;
            grt["GuarantSumLetter"] = "одна тисяча";
            grt["MFOBlockAcc"] = "300001";
            ds.tblGuaranteeRequest.Rows.Add(grt);
            DataRow back = Serializator.DeserializeGuarant(Serializator.SerializeGuarant(grt, out strMsg), out strMsg);
            Assert.Equal(string.Empty, strMsg);
            Assert.Equal(-1, back["GuaranteeID"]);
            Assert.Equal(1250.07m, back["GuarantSum"]);
            Assert.Equal("одна тисяча", back["GuarantSumLetter"]);
            Assert.Equal("300001", back["MFOBlockAcc"]);

            // An XML root with no rows parses but carries no data, so both deserializers return
            // null with the same message.
            byte[] rawEmpty = Encoding.UTF8.GetBytes("<DocumentElement />");
            Assert.Null(Serializator.DeserializeDocument(rawEmpty, out strMsg));
            Assert.Equal("Дані відсутні !", strMsg);
            Assert.Null(Serializator.DeserializeGuarant(rawEmpty, out strMsg));
            Assert.Equal("Дані відсутні !", strMsg);
        }
    }
}
