/*
 * Builds a DataSet named DataSetRFS in code, with two tables, tblDocuments and
 * tblGuaranteeRequest. Each table has a fixed list of columns, and typed properties give access to
 * both. The names passed to the base DataTable constructors are the keys the properties look the
 * tables up by. No primary keys, relations or constraints are defined, so rows of the two tables
 * are not linked, and every column allows DBNull by default.
 */
using System;
using System.Data;

namespace RFSSerializator
{
    /// <summary>
    /// Типізований набір даних обміну з RFS: документи та заявки на гарантію,
    /// з тими колонками, які читають та зв'язують Serializator і MileRo.
    /// </summary>
    [Serializable]
    public partial class DataSetRFS : DataSet
    {
        public DataSetRFS()
        {
            this.DataSetName = "DataSetRFS";
            this.Tables.Add(new tblDocumentsDataTable());
            this.Tables.Add(new tblGuaranteeRequestDataTable());
        }

        public tblDocumentsDataTable tblDocuments
        {
            // Tables[...] yields null when no table has this name, so the property then returns
            // null. The cast throws if a table of another type holds the name.
            get { return (tblDocumentsDataTable)this.Tables["tblDocuments"]; }
        }

        public tblGuaranteeRequestDataTable tblGuaranteeRequest
        {
            get { return (tblGuaranteeRequestDataTable)this.Tables["tblGuaranteeRequest"]; }
        }

        [Serializable]
        public partial class tblDocumentsDataTable : DataTable
        {
            public tblDocumentsDataTable() : base("tblDocuments")
            {
                // After the document fields come two signature slots, each made of a flag, an
                // identifier string and the raw signature bytes.
                this.Columns.Add("DocumentID", typeof(int));
                this.Columns.Add("ClientDocID", typeof(int));
                this.Columns.Add("DocumentStateID", typeof(int));
                this.Columns.Add("IsClientDoc", typeof(bool));
                this.Columns.Add("DocumentNum", typeof(string));
                this.Columns.Add("RawData", typeof(byte[]));
                this.Columns.Add("IsSign1", typeof(bool));
                this.Columns.Add("SignArmID1", typeof(string));
                this.Columns.Add("RawSign1", typeof(byte[]));
                this.Columns.Add("IsSign2", typeof(bool));
                this.Columns.Add("SignArmID2", typeof(string));
                this.Columns.Add("RawSign2", typeof(byte[]));
                this.Columns.Add("ModifyDate", typeof(DateTime));
            }

            /// <summary>
            /// DataTable.Clone and Copy create the new table through CreateInstance, so this
            /// override keeps copies of the typed class.
            /// </summary>
            protected override DataTable CreateInstance()
            {
                return new tblDocumentsDataTable();
            }
        }

        [Serializable]
        public partial class tblGuaranteeRequestDataTable : DataTable
        {
            public tblGuaranteeRequestDataTable() : base("tblGuaranteeRequest")
            {
                this.Columns.Add("GuaranteeID", typeof(int));
                this.Columns.Add("ClientID", typeof(int));
                this.Columns.Add("BrokerID", typeof(string));
                this.Columns.Add("Edrpou", typeof(string));
                this.Columns.Add("IsBank", typeof(bool));
                // The sum is a decimal column, so amounts are kept exactly rather than as binary
                // floating point.
                this.Columns.Add("GuarantSum", typeof(decimal));
                this.Columns.Add("GuarantSumLetter", typeof(string));
                this.Columns.Add("DateTrade", typeof(DateTime));
                this.Columns.Add("IsSatisfy", typeof(bool));
                this.Columns.Add("MFOBlockAcc", typeof(string));
                this.Columns.Add("BlockAcc", typeof(string));
                this.Columns.Add("RejectCause", typeof(string));
                this.Columns.Add("ModifyDate", typeof(DateTime));
            }

            /// <summary>
            /// As for tblDocuments, this keeps Clone and Copy of this table typed.
            /// </summary>
            protected override DataTable CreateInstance()
            {
                return new tblGuaranteeRequestDataTable();
            }
        }
    }
}
