/*
 * Pairs one SQL statement with its Result and an integer modification key, all set once by the
 * constructor and read through internal getters.
 */
using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.MetaData
{
	class SqlError
	{
		int		_modificationKey;
		Result	_result;
		/// <summary>
		/// The constructor overwrites this empty default with whatever is passed, including null.
		/// </summary>
		string	_sqlStatement = "";

		internal int ModificationKey { get { return _modificationKey; } }
		internal Result Result { get { return _result; } }
		internal string SqlStatement { get { return _sqlStatement; } }

		internal SqlError(int modificationKey, Result result, string sqlStatement)
		{
			_modificationKey = modificationKey;
			_result = result;
			_sqlStatement = sqlStatement;
		}
	}
}
