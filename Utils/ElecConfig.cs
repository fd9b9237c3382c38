/*
 * Lists possible electrode wirings for an element count. In mutual mode there is one RX/TX split
 * for each RX count from 1 up to the element count, with enough TX lines that RX times TX covers
 * every element. Other modes get a single all-RX entry.
 */
using System.Collections.Generic;

namespace Utils
{
    public class  ElecConfig
    {
        public class ElecItem
        {
            public int PortNum { get; set; }
            public int RXNum { get; set; }
            public int TXNum { get; set; }
            public override string ToString()
            {
                return string.Format("Ports:{0},TX:{1},RX:{2}",PortNum,TXNum,RXNum);
            }
        }

        private readonly CapMode mode;
        private readonly int eleCnt;

        public ElecConfig(CapMode mode, int eleCnt)
        {
            this.mode = mode;
            this.eleCnt = eleCnt;
        }

        /// <summary>
        /// Builds a new array on each call; with zero or fewer elements, mutual mode returns an
        /// empty array because the loop never runs.
        /// </summary>
        public object[] Items()
        {
            List<ElecItem> items = new();
            if (mode ==  CapMode.MUTUAL)
            {
                int rx = 0, tx = 0;
                int i = 0;
                int port = 0;
                for (i = 1; i <= eleCnt; i++)
                {
                    rx =  i;
                    // Ceiling of eleCnt / rx. For example, with 6 elements and rx 4: 6/4 = 1, and
                    // 1*4 < 6 gives tx 2, so 6 ports.
                    tx = eleCnt / i;
                    if (tx * rx < eleCnt) tx++;
                    // For example, 6 elements with rx 3 gives tx 2, so 5 ports.
                    port = tx + rx;
                    items.Add(new ElecItem() { RXNum = rx, TXNum = tx, PortNum=port});
                }
            }
            else
            {
                // Non-mutual mode lists every element as RX with no TX.
                items.Add(new ElecItem() { RXNum = eleCnt, TXNum = 0, PortNum = eleCnt });
            }

            return items.ToArray();
        }
    }
}
