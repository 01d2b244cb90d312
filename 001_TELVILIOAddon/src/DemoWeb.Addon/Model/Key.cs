using System;

namespace TELVILIO.Addon.Demo.Model
{
    class keyAttribute : Attribute
    {
        public keyAttribute()
        {
        }
    }
}
