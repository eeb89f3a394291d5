namespace ADCRLib.ErrorHandlers
{
	/// <summary>Takes the errors of a collection pass, to be reported with its results.</summary>
	public interface IErrorHandler<T>
	{
		void LogError(T error);
	}
}
