namespace Welririx.Core
{
    /// <summary>
    /// Result codes the framework and the generated business objects share. They are long constants,
    /// like the generated error structs, so that <c>new Result(ResultCodes.Component.AddRecordException, ...)</c>
    /// and <c>res[0].Code == ResultCodes.NewComponent</c> compile without a cast.
    /// </summary>
    public static class ResultCodes
    {
        /// <summary>GetChild created the child instead of finding one.</summary>
        public const long NewComponent = 110000001;

        /// <summary>
        /// Codes of a component's own work: validation and the record operations.
        /// </summary>
        public static class Component
        {
            public const long ValidationFailedExpired = 110001001;
            public const long AddRecordException = 110001002;
            public const long UpdateRecordException = 110001003;
            public const long DeleteRecordException = 110001004;
            public const long RecordNotFound = 110001005;
            public const long RequiredIDsMissing = 110001006;
            public const long LicenseNotHeld = 110001007;
            public const long NoTable = 110001008;
            public const long NotCreated = 110001009;
        }

        /// <summary>
        /// Codes of the generated property setters (SetDataValue and its kin).
        /// </summary>
        public static class DBCodeGen
        {
            public const long InvalidPropertyValue = 110002001;
            public const long InvalidPropertySpecified = 110002002;
        }
    }
}
