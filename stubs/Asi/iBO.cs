// Stand-in for the host's business objects (iBO): CActivity reads and writes one row of
// dbo.Activity; errors are collected as CError items, as the iBO error collection reports them.
using System;
using System.Collections;
using System.Collections.Generic;
using Asi.iBO.Errors;
using MySqlConnector;

namespace Asi.iBO
{
    /// <summary>The signed-in user on whose behalf business objects are saved.</summary>
    public interface IiMISUser
    {
        string UserId { get; }
    }

    public class CiMISUser : IiMISUser
    {
        public CiMISUser(string userId) { UserId = userId; }
        public string UserId { get; }
    }

    public abstract class iboBase
    {
        protected iboBase(IiMISUser user) { User = user; }
        public IiMISUser User { get; }
        public CErrors Errors { get; } = new CErrors();
        public int ErrorsCount => Errors.ErrorCount;
        public abstract bool Validate();
        public abstract bool Save();
    }
}

namespace Asi.iBO.Errors
{
    public class CError
    {
        public int Number { get; set; }
        public string Category { get; set; }
        public string Method { get; set; }
        public string Location { get; set; }
        public string Message { get; set; }
    }

    public class CErrors : IEnumerable
    {
        private readonly List<CError> _items = new List<CError>();
        public int ErrorCount => _items.Count;
        public void Add(CError error) { _items.Add(error); }
        public void Clear() { _items.Clear(); }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }
}

namespace Asi.iBO.ContactManagement
{
    using Asi.iBO;

    /// <summary>One activity of a contact: a row of dbo.Activity.</summary>
    public class CActivity : iboBase
    {
        private static readonly string[] Columns =
        {
            "ID", "ACTIVITY_TYPE", "TRANSACTION_DATE", "EFFECTIVE_DATE", "THRU_DATE", "TICKLER_DATE", "PRODUCT_CODE",
            "OTHER_CODE", "DESCRIPTION", "SOURCE_CODE", "CATEGORY", "AMOUNT", "UNITS", "ACTION_CODES", "PAY_METHOD",
            "NOTE", "NOTE_2", "CO_ID", "OTHER_ID", "MEMBER_TYPE", "UF_1", "UF_2", "UF_3", "UF_4", "UF_5", "UF_6", "UF_7"
        };

        /// <summary>A new activity of the given type for the contact.</summary>
        public CActivity(IiMISUser user, string activityType, string contactId) : base(user)
        {
            ActivityType = activityType;
            ContactId = contactId;
        }

        /// <summary>The stored activity with that key.</summary>
        public CActivity(IiMISUser user, int sequenceNumber) : base(user)
        {
            using (var cn = HostDatabase.Open())
            using (var cmd = new MySqlCommand("select " + string.Join(", ", Columns) + " from Activity where SEQN = @seqn", cn))
            {
                cmd.Parameters.AddWithValue("@seqn", sequenceNumber);
                using (var r = cmd.ExecuteReader())
                {
                    if (!r.Read())
                        throw new ArgumentException($"Activity {sequenceNumber} does not exist.");
                    SequenceNumber = sequenceNumber;
                    var v = new object[Columns.Length];
                    for (int i = 0; i < v.Length; i++) v[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                    FromValues(v);
                }
            }
        }

        public int SequenceNumber { get; private set; }
        public string ContactId { get; set; }
        public string ActivityType { get; set; }
        public DateTime TransactionDate { get; set; }
        public DateTime EffectiveDate { get; set; }
        public DateTime ThruDate { get; set; }
        public DateTime TicklerDate { get; set; }
        public string ProductCode { get; set; }
        public string OtherCode { get; set; }
        public string Description { get; set; }
        public string SourceCode { get; set; }
        public string CategoryCode { get; set; }
        public decimal Amount { get; set; }
        public decimal Units { get; set; }
        public string ActionCodes { get; set; }
        public string PayMethod { get; set; } = "";
        public string Note { get; set; }
        public string Note2 { get; set; }
        public string InstituteContactId { get; set; } = "";
        public string OtherContactId { get; set; }
        public string CustomerTypeCode { get; set; } = "";
        public string UserField1 { get; set; }
        public string UserField2 { get; set; }
        public string UserField3 { get; set; }
        public decimal UserField4 { get; set; }
        public decimal UserField5 { get; set; }
        public DateTime UserField6 { get; set; }
        public DateTime UserField7 { get; set; }
        public string Text { get; set; }
        public bool Visible { get; set; } = true;

        private object[] ToValues() => new object[]
        {
            ContactId, ActivityType, Date(TransactionDate), Date(EffectiveDate), Date(ThruDate), Date(TicklerDate), ProductCode,
            OtherCode, Description, SourceCode, CategoryCode, Amount, Units, ActionCodes, PayMethod,
            Note, Note2, InstituteContactId, OtherContactId, CustomerTypeCode, UserField1, UserField2, UserField3,
            UserField4, UserField5, Date(UserField6), Date(UserField7)
        };

        private void FromValues(object[] v)
        {
            ContactId = S(v[0]); ActivityType = S(v[1]); TransactionDate = D(v[2]); EffectiveDate = D(v[3]);
            ThruDate = D(v[4]); TicklerDate = D(v[5]); ProductCode = S(v[6]); OtherCode = S(v[7]); Description = S(v[8]);
            SourceCode = S(v[9]); CategoryCode = S(v[10]); Amount = M(v[11]); Units = M(v[12]); ActionCodes = S(v[13]);
            PayMethod = S(v[14]); Note = S(v[15]); Note2 = S(v[16]); InstituteContactId = S(v[17]); OtherContactId = S(v[18]);
            CustomerTypeCode = S(v[19]); UserField1 = S(v[20]); UserField2 = S(v[21]); UserField3 = S(v[22]);
            UserField4 = M(v[23]); UserField5 = M(v[24]); UserField6 = D(v[25]); UserField7 = D(v[26]);
        }

        private static object Date(DateTime d) => d == DateTime.MinValue ? DBNull.Value : (object)d;
        private static string S(object o) => o == null ? "" : Convert.ToString(o);
        private static DateTime D(object o) => o == null ? DateTime.MinValue : Convert.ToDateTime(o);
        private static decimal M(object o) => o == null ? 0M : Convert.ToDecimal(o);

        /// <summary>An activity needs a type and a contact.</summary>
        public override bool Validate()
        {
            Errors.Clear();
            if (string.IsNullOrEmpty(ActivityType))
                Errors.Add(new CError { Number = 1, Category = "Validation", Method = "Validate", Location = "CActivity", Message = "Activity type is required." });
            if (string.IsNullOrEmpty(ContactId))
                Errors.Add(new CError { Number = 2, Category = "Validation", Method = "Validate", Location = "CActivity", Message = "Contact ID is required." });
            return Errors.ErrorCount == 0;
        }

        /// <summary>Inserts a new activity (and learns its key) or updates the stored one.</summary>
        public override bool Save()
        {
            if (!Validate()) return false;
            var values = ToValues();
            using (var cn = HostDatabase.Open())
            using (var cmd = cn.CreateCommand())
            {
                for (int i = 0; i < Columns.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i] ?? (Columns[i].EndsWith("_DATE") || Columns[i] == "UF_6" || Columns[i] == "UF_7" ? DBNull.Value : (object)""));
                if (SequenceNumber == 0)
                {
                    var names = new List<string>();
                    for (int i = 0; i < Columns.Length; i++) names.Add("@p" + i);
                    cmd.CommandText = $"insert into Activity ({string.Join(", ", Columns)}) values ({string.Join(", ", names)}); select last_insert_id();";
                    SequenceNumber = Convert.ToInt32(cmd.ExecuteScalar());
                }
                else
                {
                    var sets = new List<string>();
                    for (int i = 0; i < Columns.Length; i++) sets.Add($"{Columns[i]} = @p{i}");
                    cmd.CommandText = $"update Activity set {string.Join(", ", sets)} where SEQN = @seqn";
                    cmd.Parameters.AddWithValue("@seqn", SequenceNumber);
                    cmd.ExecuteNonQuery();
                }
            }
            return true;
        }
    }
}
