using System;

namespace Pelbenix.Event.EventHandlers
{
    public delegate void GuidHandler(Guid id);

    public delegate void PeriodHandler(Guid id, int period);
}
