/*
 * A single synchronous call that returns nothing.
 */
namespace NodeV2.ViewModels.Interfaces
{
   public interface IRateInStore
   {
       void RateInStore();
   }
}
