/*
 * Names how a query run ended: cancelled, completed or failed.
 */
namespace NQueryManager
{
    public enum QueryResult
    {
        Cancelled, Completed, Error
    }

}
