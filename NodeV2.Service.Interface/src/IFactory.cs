/*
 * Generic factory contract with a single Create method returning a T.
 */
namespace NodeV2.Service.Interface
{
    public interface IFactory<T>
    {
        T Create();
    }
}
