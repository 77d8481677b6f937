/*
 * Exposes a version string.
 */
using System;
namespace NodeV2.ViewModels.Interfaces
{
    public interface IAppVersion
    {
        string Version { get;}
    }
}
