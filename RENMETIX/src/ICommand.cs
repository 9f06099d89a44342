namespace RENMETIX
{
    /// <summary>
    /// A command that the server sends to a client; its handler returns no result.
    /// </summary>
    public interface ICommand
    {
    }

    /// <summary>
    /// A query that the server sends to a client; its handler returns a TResult.
    /// </summary>
    public interface IQuery<TResult>
    {
    }
}
