/*
 * Attribute storing the MagicPlatform values given to its params constructor in Platforms.
 */
using System;

namespace AppCore
{
    public class SupportedPlatformsAttribute : Attribute {
        public MagicPlatform[] Platforms;

        public SupportedPlatformsAttribute(params MagicPlatform[] platforms)
            : base() {
            this.Platforms = platforms;
        }
    }
}
