/*
 * Declares two client operations: invoking a command or query, and checking for updates.
 */
namespace RENMETIX
{
    using System;

    public interface IC3Client
    {
        void InvokeCommandOrQuery(Guid invokeId, string cqTypeName, object cq);

        void CheckForUpdate();
    }
}
