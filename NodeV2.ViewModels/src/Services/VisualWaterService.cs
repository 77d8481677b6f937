/*
 * Implements IFeature with no members beyond an empty constructor.
 */
using NodeV2.Utilities;

namespace NodeV2.ViewModels.Services
{
    class VisualWaterService : IFeature
    {
        public VisualWaterService()
        {
        }
    }
}
