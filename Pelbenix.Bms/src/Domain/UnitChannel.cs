/*
 * Records how many channels each unit of a device has, and turns a unit number plus a channel into
 * a running cell number across units. Both classes are protobuf contracts.
 */
using System;
using System.Collections.Generic;

namespace Pelbenix.Bms.Domain
{
    [ProtoBuf.ProtoContract()]
    public class UnitChannel
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid Id { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public int UnitNo { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public int NumOfChannel { get; set; }
    }

    [ProtoBuf.ProtoContract()]
    public class DeviceChannel
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid Id { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public List<UnitChannel> UnitChannels { get; private set; }

        public DeviceChannel() : this(Guid.Empty, new List<UnitChannel>())
        {
        }

        public DeviceChannel(Guid id) : this(id, new List<UnitChannel>())
        {
        }

        public DeviceChannel(Guid id, List<UnitChannel> unitChannels)
        {
            this.Id = id;
            // The list is stored as given, not copied, so later changes the caller makes to it
            // affect the cell numbering.
            this.UnitChannels = unitChannels;
        }

        //for Legacy
        public int GetCellNo(byte unitNo, byte channel, int defaultChannel)
        {
            // For example, with units {1: 16, 2: 0}, defaultChannel 24, unitNo 3 and channel 5,
            // the result is 16 + 24 + 5 = 45; unitNo 0 or 1 returns the channel itself.
            return this.GetPreviousUnitCellNo(unitNo, defaultChannel) + channel; 
        }

        private int GetPreviousUnitCellNo(byte unitNo, int defaultChannel)
        {
            int cellNo = 0;

            // Sums the units numbered below unitNo; a unit with no entry, or with NumOfChannel 0,
            // counts as defaultChannel, and for a repeated UnitNo the first entry wins.
            for (int i=1; i<unitNo; i++)
            {
                int channel = 0;
                foreach (UnitChannel unitChannel in this.UnitChannels)
                {
                    if ( unitChannel.UnitNo == i)
                    {
                        channel = unitChannel.NumOfChannel;
                        break;
                    }
                }

                if ( channel == 0)
                {
                    channel = defaultChannel;
                }
                
                cellNo += channel;
            }

            return cellNo;
        }
    }
}
