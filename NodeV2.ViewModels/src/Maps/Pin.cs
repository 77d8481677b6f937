/*
 * Plain data for one map marker: label, address, a Position and a separate NewPosition, a PinType,
 * a device Guid and an untyped MarkerId.
 */
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Services;
using System;

namespace NodeV2.ViewModels.Maps
{
    public class Pin
    {
        public string Address { get; set; }

        public string Label { get; set; }

        public object MarkerId { get; set; }

        public Position Position { get; set; }

        public PinType Type { get; set; }

        public Position NewPosition { get; set; }

        public Guid DeviceId { get; set; }
    }
}
