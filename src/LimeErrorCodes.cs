using System;
using System.Linq;

namespace Nordalix.TemplateManager.Addin {
    static class LimeErrorCodes {

        static int[] codes = new int[] {
            -2130558174, // Get File Failed: Get Network File Failed
        };

        /// <summary>
        /// Lets callers show known Lime COM errors as plain info boxes instead of logged errors.
        /// </summary>
        public static bool Contains(int code) {
            return codes.Contains(code);
        }
    }
}
