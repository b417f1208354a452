/*
 * Builds an eager list of integers between two ends, counting up or down.
 */
using System.Collections.Generic;

namespace jalneLin.Filing.CommonLayer.Core
{
   public static class IntHelper 
    {


        /// <summary>
        /// Both ends are included: 3.To(5) gives 3,4,5, 5.To(3) gives 5,4,3, and 2.To(2) gives only
        /// 2.
        /// </summary>
        public static IEnumerable<int> To(this int source, int rangeEnd)
        {
            List<int> numbers = new List<int>();
            if (rangeEnd >= source)
            {
                for (int i = source; i <= rangeEnd; i++)
                {
                    numbers.Add(i);
                }
            }
            else
            {
                for (int i = source; i >= rangeEnd; i--)
                {
                    numbers.Add(i);
                }
 
            }
            return numbers;
        }


    }
}
