/*
 * Checks how Result values combine through + and Add. A chain keeps every entry in order and
 * indexable by position. It takes its Code and Severity from the error entry. It fails once any
 * entry is an error, while a warning alone still counts as success.
 */
using Welririx.Core;
using Xunit;

namespace Welririx.MetaData.Tests
{
    public class ResultTests
    {
        [Fact]
        public void AChainFailsWhenAnyEntryFailsAndKeepsItsEntriesInOrder()
        {
            Assert.True((Result.Success + Result.NoDataFound).IsNoDataFound);
            Assert.True(new Result(1, ResultSeverity.Warning, "w").IsSuccess);

            Result oChain = Result.Success + new Result(31011, ResultSeverity.Error, "first");
            oChain += Result.NoDataFound;
            oChain = oChain.Add(new Result(2, ResultSeverity.Warning, "second"));
            Assert.True(oChain.HasFailed);
            // The NoDataFound entry in the middle of the chain does not make the chain report no
            // data once an error is present.
            Assert.False(oChain.IsNoDataFound);
            Assert.Equal(31011, oChain.Code);
            Assert.Equal("first", oChain[0].Description);
            Assert.Equal("second", oChain[2].Description);
            // Log texts read the severity by name.
            Assert.Equal("Error", oChain.Severity.ToString());
            Assert.Equal("FatalError", ResultSeverity.Fatal_Error.ToString());
        }
    }
}
