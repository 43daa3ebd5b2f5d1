/*
 * Exposes a single shared read-only constant, GST, set to 0.1.
 */
using System;

namespace BraneTro.Service
{
    public static class Configuration
    {
        public static readonly Double GST = 0.1;
    }
}
