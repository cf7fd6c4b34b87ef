/*
 * Maps any promise failure to GameException<CommonError>, passing the caught exception along with
 * the code. HTTP problems are sorted by error code into BadRequest, IncorrectState or Server.
 * Non-HTTP exceptions, problems without details and unknown codes all become Unhandled.
 */
using GameShared;
using Turbine.Threading.Deferrable;
using Turbine.WebUtils;

namespace ServiceClients
{
	public static class ServiceClientsCommonError
	{
		public static IPromise<T> CatchCommonErrorsDefault<T>(this IPromise<T> promise)
		{
			return promise.Catch(ex =>
			{
				HttpProblemException cre = ex as HttpProblemException;
				if (cre == null)
				{
					throw new GameException<CommonError>(CommonError.Unhandled, ex);
				}
				if (cre.HttpProblem == null)
				{
					throw new GameException<CommonError>(CommonError.Unhandled, cre);
				}
				// For example, a problem with code "ERROR_SERVER" is rethrown as
				// CommonError.Server.
				switch (cre.HttpProblem.ErrorCode)
				{
				case "ERROR_CLIENT_BAD_REQUEST":
					throw new GameException<CommonError>(CommonError.BadRequest, cre);
				case "ERROR_CLIENT_INCORRECT_STATE":
					throw new GameException<CommonError>(CommonError.IncorrectState, cre);
				case "ERROR_SERVER":
					throw new GameException<CommonError>(CommonError.Server, cre);
				default:
					throw new GameException<CommonError>(CommonError.Unhandled, cre);
				}
			});
		}
	}
}
