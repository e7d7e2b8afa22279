/*
 * Plain holder for a volume's available, total and used space, its type and its storage name.
 */
using System;

namespace RalraVel
{
    public class Volume
    {

        public long Avail { get; set; }
        public string Type { get; set; }
        public long Total { get; set; }
        public long Used { get; set; }
        public string Storage { get; set; }



    }
}
