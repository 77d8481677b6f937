/*
 * Hands a result of type T back to a receiver; T is contravariant.
 */
namespace NodeV2.ViewModels.Infrastructure
{
    public interface ISetResultValue<in T>
                  {
                      void SetResultValue(T t);
                  }
}
