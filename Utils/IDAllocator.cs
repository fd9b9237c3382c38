/*
 * Hands out the smallest unused id from 0 to 999, tracked in a shared static set, and Recycle
 * makes an id available again.
 */
namespace Utils
{
    public static class IDAllocator
    {
        private static HashSet<int> used_ids = new HashSet<int>();

        public static int GetOne()
        {
            // If all 1000 ids are taken, this unrecorded value is returned.
            int r = ushort.MaxValue;
            for (int i = 0; i < 1000; i++)
            {
                if (!used_ids.Contains(i))
                {
                    used_ids.Add(i);
                    r = i;
                    break;
                }
            }

            return r;
        }

        public static void Recycle(int id)
        {
            if (used_ids.Contains(id)) used_ids.Remove(id);
        }
    }
}
