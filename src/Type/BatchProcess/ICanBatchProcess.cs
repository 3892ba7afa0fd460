/*
 * Declares callbacks for fixed, regular and late main updates, before, during and after async
 * updates, and enable and disable, each taking an EmbeddedBP<T>; GetBaseEmbedded returns one with
 * no argument.
 */
namespace DranoBex.Runtime.Type.BatchProcess
{
    public interface ICanBatchProcess<T>
    {
        void AgencyMainFixedUpdate(EmbeddedBP<T> emb);
        void AgencyMainUpdate(EmbeddedBP<T> emb);
        void AgencyMainLateUpdate(EmbeddedBP<T> emb);
        void AgencyAsyncBeforeUpdate(EmbeddedBP<T> emb);
        void AgencyAsyncUpdate(EmbeddedBP<T> emb);
        void AgencyAsyncAfterUpdate(EmbeddedBP<T> emb);
        void AgencyOnEnable(EmbeddedBP<T> emb);
        void AgencyOnDisable(EmbeddedBP<T> emb);
        EmbeddedBP<T> GetBaseEmbedded();
    }
}
