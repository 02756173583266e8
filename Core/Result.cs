/*
 * Carries the outcome of a call as a code, a severity and a text, and combines outcomes. Each
 * Result keeps a list of entries that starts as just itself. The + operator copies both lists into
 * a new Result, which takes its code, text and exception from the first entry and its severity
 * from the worst, leaving both operands unchanged. Success and NoDataFound are shared instances,
 * recognised by reference only.
 */
using System;
using System.Collections.Generic;

namespace Welririx.Core
{
    /// <summary>
    /// How bad a Result is. Everything above Warning is a failure; the alias names share one value.
    /// </summary>
    public enum ResultSeverity
    {
        None = 0,
        Info = 1,
        Warning = 2,
        /// <summary>
        /// IsSuccess holds only up to Warning, so UserError is the first severity that counts as a
        /// failure.
        /// </summary>
        UserError = 3,
        // In this order ToString() gives Error, SevereError and FatalError (as log texts such as
        // WebServicesCodeGen's "!! Error !!" read them) rather than an alias.
        ERROR = 4,
        Error = 4,
        ERROR_SEVERE = 5,
        SevereError = 5,
        SystemError = 6,
        Critical = 7,
        Fatal = 8,
        FatalError = 8,
        Fatal_Error = 8,
        Abort = 9,
        Close = 10
    }

    /// <summary>
    /// The outcome of a call: a code, a severity and a text. Results chain through + and Add;
    /// the chain fails when any of its entries fails, and [i] reads the entries in the order recorded.
    /// </summary>
    [Serializable]
    public class Result
    {
        /// <summary>
        /// These are compared by reference, so a new Result(0, ResultSeverity.None, "Success") is
        /// not absorbed by +, and a new code-1 result does not satisfy IsNoDataFound.
        /// </summary>
        private static readonly Result m_oSuccess = new Result(0, ResultSeverity.None, "Success");
        private static readonly Result m_oNoDataFound = new Result(1, ResultSeverity.None, "No data found");

        private readonly List<Result> m_aEntries = new List<Result>();
        private long m_lCode;
        private ResultSeverity m_eSeverity;
        private string m_sDescription;
        private Exception m_oException;

        public Result(long lCode, ResultSeverity eSeverity, string sDescription)
            : this(null, lCode, eSeverity, sDescription, null)
        {
        }

        public Result(long lCode, ResultSeverity eSeverity, Exception oException)
            : this(null, lCode, eSeverity, oException == null ? null : oException.Message, oException)
        {
        }

        public Result(long lCode, ResultSeverity eSeverity, string sDescription, Exception oException)
            : this(null, lCode, eSeverity, sDescription, oException)
        {
        }

        /// <summary>
        /// sDetail is appended after one space, e.g. "Load failed" and "DBTABLE" give "Load failed
        /// DBTABLE"; a null or empty detail leaves the description unchanged.
        /// </summary>
        public Result(long lCode, ResultSeverity eSeverity, string sDescription, string sDetail, bool bLog)
            : this(null, lCode, eSeverity, string.IsNullOrEmpty(sDetail) ? sDescription : sDescription + " " + sDetail, null)
        {
        }

        public Result(object oSource, long lCode, ResultSeverity eSeverity, string sDescription)
            : this(oSource, lCode, eSeverity, sDescription, null)
        {
        }

        public Result(object oSource, long lCode, ResultSeverity eSeverity, string sDescription, Exception oException)
        {
            m_lCode = lCode;
            m_eSeverity = eSeverity;
            m_sDescription = sDescription;
            m_oException = oException;
            m_aEntries.Add(this);
        }

        private Result(List<Result> aEntries)
        {
            m_aEntries = aEntries;
            // Code and text come from the first entry, severity from the worst: a Warning with
            // code 7 plus an Error with code 6002 gives code 7 with severity Error.
            m_lCode = aEntries[0].m_lCode;
            m_sDescription = aEntries[0].m_sDescription;
            m_oException = aEntries[0].m_oException;
            foreach (Result oEntry in aEntries)
            {
                if (oEntry.m_eSeverity > m_eSeverity) { m_eSeverity = oEntry.m_eSeverity; }
            }
        }

        public static Result Success { get { return m_oSuccess; } }

        public static Result NoDataFound { get { return m_oNoDataFound; } }

        public bool IsSuccess { get { return m_eSeverity <= ResultSeverity.Warning; } }

        public bool HasFailed { get { return !IsSuccess; } }

        /// <summary>
        /// True only when every entry is the NoDataFound instance; NoDataFound plus a Warning makes
        /// a two-entry chain for which this is false, although IsSuccess stays true.
        /// </summary>
        public bool IsNoDataFound { get { return m_aEntries.TrueForAll(oEntry => ReferenceEquals(oEntry, m_oNoDataFound)); } }

        public long Code { get { return m_lCode; } }

        public ResultSeverity Severity { get { return m_eSeverity; } }

        public string Description { get { return m_sDescription; } }

        public Exception Exception { get { return m_oException; } }

        public Result this[int iIndex] { get { return m_aEntries[iIndex]; } }

        /// <summary>How many entries [i] can read.</summary>
        internal int EntryCount { get { return m_aEntries.Count; } }

        /// <summary>
        /// Returns a new Result without changing this one, so keep the returned value, e.g. oResult
        /// = oResult.Add(oNext).
        /// </summary>
        public Result Add(Result oResult)
        {
            return this + oResult;
        }

        public static Result operator +(Result oLeft, Result oRight)
        {
            // Success and null are absorbed: Success + x returns x itself, and null + null returns
            // null.
            if (oLeft == null || ReferenceEquals(oLeft, m_oSuccess)) { return oRight; }
            if (oRight == null || ReferenceEquals(oRight, m_oSuccess)) { return oLeft; }
            // Two NoDataFound results stay the single shared instance, so IsNoDataFound still
            // holds.
            if (ReferenceEquals(oLeft, m_oNoDataFound) && ReferenceEquals(oRight, m_oNoDataFound)) { return oLeft; }
            List<Result> aEntries = new List<Result>(oLeft.m_aEntries);
            aEntries.AddRange(oRight.m_aEntries);
            return new Result(aEntries);
        }

        public override string ToString()
        {
            return m_lCode + " " + m_eSeverity + ": " + m_sDescription;
        }
    }
}
