/*
 * Holds 322 text values as one masked UTF-8 byte block and hands each one out through its own
 * numbered getter. The static constructor fills EncodedData and unmasks it in place once, before
 * any getter or field can be reached, so every later read sees plain UTF-8 bytes. Each GetStringN
 * checks slot N of CachedStrings and calls Decode only when that slot is null, passing its own
 * offset and byte count. Decode turns that byte range into a string, stores it in the slot and
 * returns it. The getters' ranges follow one another with no gaps or overlaps from offset 0 to
 * 4351, so the offsets must stay in step with the byte block.
 */
namespace App.Strings {
    using System.Runtime.InteropServices;
    #pragma warning disable
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class StringTable {
            
        /// <summary>
        /// Holds the masked bytes at first; the unmasking loop then overwrites them in place, so
        /// after construction it holds the UTF-8 bytes that Decode reads. Nothing masks them again.
        /// Because the field is internal and not readonly, a write to it from elsewhere in the
        /// assembly changes every string that is not cached yet, while strings already cached keep
        /// the value they were decoded with.
        /// </summary>
        internal static byte[] EncodedData;
            
        /// <summary>
        /// Has one slot per getter, indexed 0 to 321. A null slot means the string has not been
        /// decoded yet, and any non-null value, including an empty string, counts as filled. Slots
        /// are only ever written by Decode and are never cleared, so each string normally costs one
        /// decode for the life of the application domain.
        /// </summary>
        internal static string[] CachedStrings; 
            
        /// <summary>
        /// The runtime runs this once, before the first access to any static member of the class,
        /// so a getter never sees the masked bytes or a null CachedStrings array. If it threw, the
        /// type would stay uninitialised and every later access to it would raise
        /// TypeInitializationException.
        /// </summary>
        static StringTable() { 
            // Size 322 matches GetString0 through GetString321. A getter with index 322 or higher
            // would need a larger array, or else Decode would throw IndexOutOfRangeException when
            // it stores the result, after the decoding work is already done.
            CachedStrings = new string[322];
            // These literal bytes are the masked form, and their order and count must line up with
            // the offset and count pairs in the getters. Inserting or removing even one byte here
            // shifts every range after that point and also changes the position-based mask for
            // each byte that moves.
            EncodedData = new byte[] {
                    248, 248, 233, 132, 254, 228, 239, 254, 147, 142, 235, 196, 223, 226, 220, 205, 206, 207, 200, 131, 
                    145, 144, 203, 202, 197, 157, 199, 130, 152, 216, 198, 210, 165, 185, 184, 185, 190, 160, 188, 180, 173, 
                    251, 237, 237, 226, 244, 237, 226, 185, 233, 235, 248, 179, 236, 244, 252, 163, 224, 249, 246, 248, 246, 
                    224, 224, 152, 142, 165, 134, 128, 139, 141, 148, 206, 195, 174, 142, 144, 130, 137, 135, 159, 137, 216, 
                    200, 206, 211, 220, 207, 194, 193, 197, 193, 199, 158, 154, 147, 163, 165, 161, 189, 183, 185, 173, 161, 
                    183, 166, 224, 228, 244, 247, 239, 224, 232, 153, 254, 252, 236, 233, 255, 248, 224, 224, 244, 244, 228, 
                    227, 170, 240, 29, 78, 104, 12, 26, 31, 13, 8, 16, 18, 83, 85, 71, 83, 81, 86, 124, 90, 81, 85, 
                    91, 91, 28, 73, 93, 19, 85, 73, 66, 69, 85, 86, 126, 43, 123, 125, 111, 123, 121, 126, 34, 96, 111, 
                    101, 99, 39, 98, 119, 117, 118, 56, 106, 106, 109, 117, 115, 117, 41, 48, 83, 119, 115, 52, 71, 15, 26, 
                    29, 12, 29, 27, 57, 3, 3, 22, 20, 9, 9, 21, 13, 31, 31, 31, 55, 50, 61, 13, 25, 28, 6, 
                    22, 20, 63, 25, 87, 55, 26, 36, 63, 45, 39, 58, 31, 45, 63, 54, 42, 33, 45, 102, 4, 43, 43, 
                    46, 62, 54, 45, 19, 42, 48, 41, 59, 126, 3, 37, 55, 35, 33, 38, 228, 196, 220, 137, 232, 192, 217, 
                    195, 198, 238, 197, 213, 206, 200, 192, 133, 244, 212, 204, 153, 255, 211, 208, 210, 197, 214, 212, 225, 
                    196, 210, 215, 218, 228, 239, 225, 253, 231, 224, 226, 173, 196, 226, 233, 237, 227, 227, 200, 234, 249, 
                    240, 253, 253, 218, 250, 236, 248, 252, 247, 245, 255, 245, 238, 180, 211, 139, 130, 132, 140, 138, 169, 
                    131, 159, 128, 138, 132, 133, 131, 137, 167, 138, 148, 157, 148, 144, 157, 139, 178, 146, 134, 211, 185, 
                    156, 134, 155, 145, 152, 175, 165, 188, 172, 170, 141, 173, 169, 226, 132, 161, 181, 163, 176, 165, 188, 
                    147, 181, 171, 172, 184, 185, 181, 190, 187, 182, 190, 165, 246, 132, 160, 186, 88, 74, 79, 76, 104, 
                    64, 89, 67, 70, 75, 82, 68, 64, 75, 75, 70, 81, 111, 87, 82, 91, 81, 82, 92, 95, 86, 12, 16, 
                    109, 116, 112, 116, 94, 74, 83, 84, 83, 49, 54, 126, 103, 98, 114, 98, 110, 87, 108, 119, 123, 104, 125, 
                    106, 108, 124, 120, 110, 102, 97, 117, 112, 114, 114, 102, 81, 43, 61, 82, 40, 13, 27, 5, 27, 7, 15, 
                    15, 2, 13, 35, 11, 0, 9, 53, 23, 13, 61, 16, 18, 9, 19, 26, 30, 63, 25, 19, 17, 52, 12, 
                    36, 36, 45, 43, 61, 27, 44, 49, 6, 56, 49, 35, 36, 48, 32, 62, 26, 10, 60, 45, 48, 41, 47, 
                    49, 54, 7, 48, 37, 18, 44, 37, 207, 200, 220, 204, 202, 238, 250, 200, 208, 208, 201, 206, 200, 239, 
                    205, 214, 206, 212, 202, 192, 233, 222, 207, 248, 202, 195, 213, 210, 194, 210, 208, 244, 220, 238, 250, 
                    250, 231, 224, 226, 218, 227, 240, 197, 249, 246, 226, 231, 241, 255, 255, 218, 248, 250, 215, 253, 238, 
                    250, 223, 245, 255, 241, 227, 252, 211, 133, 153, 170, 144, 154, 138, 163, 155, 135, 145, 134, 141, 137, 
                    144, 173, 139, 185, 148, 150, 138, 138, 141, 137, 158, 134, 156, 130, 178, 151, 135, 149, 150, 163, 191, 
                    177, 140, 182, 172, 169, 168, 166, 166, 164, 130, 174, 162, 167, 174, 179, 181, 158, 184, 183, 179, 185, 
                    185, 145, 187, 181, 178, 189, 184, 161, 161, 108, 74, 65, 69, 75, 75, 111, 66, 77, 72, 73, 68, 
                    98, 72, 73, 68, 83, 85, 113, 74, 112, 80, 72, 110, 87, 71, 116, 84, 90, 82, 64, 80, 69, 109, 88, 
                    123, 97, 127, 105, 127, 118, 122, 73, 102, 104, 104, 118, 96, 126, 94, 116, 124, 115, 122, 114, 105, 81, 124, 
                    101, 125, 114, 89, 123, 97, 40, 14, 46, 6, 27, 1, 8, 40, 20, 2, 12, 20, 7, 19, 13, 10, 20, 
                    55, 17, 26, 27, 17, 15, 24, 59, 0, 62, 30, 58, 24, 26, 18, 47, 57, 30, 40, 34, 38, 40, 8, 
                    58, 32, 37, 49, 50, 46, 43, 43, 24, 58, 60, 11, 59, 46, 41, 56, 33, 39, 21, 41, 53, 50, 36, 
                    33, 195, 196, 198, 234, 193, 193, 202, 193, 203, 192, 212, 228, 222, 196, 193, 213, 206, 210, 215, 215, 
                    250, 218, 204, 216, 220, 215, 213, 223, 213, 206, 242, 212, 227, 231, 237, 237, 203, 247, 239, 232, 242, 
                    247, 233, 238, 232, 195, 241, 247, 243, 245, 255, 222, 251, 235, 206, 248, 227, 230, 245, 226, 226, 210, 
                    236, 246, 143, 155, 156, 128, 129, 129, 168, 152, 144, 138, 142, 134, 180, 130, 149, 144, 159, 136, 140, 
                    188, 134, 156, 153, 141, 134, 154, 159, 159, 176, 152, 134, 151, 163, 175, 172, 172, 160, 138, 180, 174, 
                    167, 179, 180, 168, 169, 169, 140, 177, 174, 171, 157, 161, 189, 186, 172, 169, 187, 188, 190, 152, 184, 
                    161, 181, 185, 67, 79, 108, 76, 94, 91, 68, 104, 90, 64, 69, 81, 82, 78, 75, 75, 118, 84, 
                    91, 82, 91, 91, 121, 69, 81, 86, 64, 69, 95, 88, 90, 120, 111, 127, 96, 102, 106, 65, 99, 
                    121, 67, 111, 108, 110, 113, 98, 96, 64, 98, 120, 125, 105, 106, 118, 115, 115, 92, 124, 100, 87, 
                    121, 98, 122, 113, 47, 19, 11, 12, 30, 27, 5, 2, 12, 45, 15, 21, 47, 10, 20, 9, 31, 22, 
                    29, 23, 10, 26, 24, 56, 10, 16, 21, 1, 2, 30, 27, 27, 4, 36, 60, 31, 43, 61, 63, 36, 45, 
                    45, 33, 35, 42, 34, 1, 61, 57, 62, 40, 45, 55, 48, 50, 13, 32, 54, 51, 62, 56, 51, 61, 33, 
                    195, 196, 198, 239, 207, 198, 192, 200, 198, 230, 216, 194, 195, 215, 208, 204, 213, 213, 232, 203, 209, 
                    207, 217, 207, 198, 202, 243, 222, 216, 209, 216, 220, 233, 255, 205, 241, 237, 234, 252, 249, 235, 236, 
                    238, 209, 244, 232, 244, 224, 232, 239, 225, 223, 255, 246, 240, 248, 246, 214, 232, 242, 243, 231, 224, 
                    252, 133, 133, 184, 155, 129, 159, 137, 159, 150, 154, 166, 142, 148, 133, 141, 129, 158, 158, 150, 188, 
                    134, 156, 153, 141, 134, 154, 159, 159, 166, 133, 155, 133, 175, 185, 188, 176, 128, 160, 184, 139, 173, 
                    182, 174, 165, 131, 191, 167, 160, 170, 175, 177, 182, 176, 141, 185, 174, 167, 190, 181, 152, 184, 180, 
                    187, 184, 90, 71, 77, 93, 75, 106, 84, 78, 71, 83, 84, 72, 73, 73, 113, 75, 91, 78, 76, 
                    81, 81, 77, 85, 71, 87, 87, 117, 73, 85, 82, 68, 65, 99, 100, 102, 94, 102, 102, 96, 104, 
                    82, 98, 114, 114, 111, 105, 99, 85, 104, 116, 104, 124, 108, 107, 117, 120, 97, 85, 113, 120, 122, 114, 
                    112, 86, 24, 14, 9, 29, 7, 1, 11, 43, 13, 15, 4, 4, 20, 33, 5, 12, 22, 30, 28, 45, 
                    17, 60, 19, 13, 11, 53, 17, 24, 26, 18, 16, 33, 37, 15, 45, 37, 43, 59, 41, 11, 35, 42, 
                    44, 36, 34, 19, 43, 8, 53, 45, 61, 31, 63, 54, 48, 56, 54, 7, 63, 1, 55, 37, 39, 48, 
                    239, 211, 216, 192, 220, 206, 216, 196, 205, 205, 228, 192, 210, 194, 226, 196, 211, 215, 221, 221, 234, 
                    208, 236, 220, 192, 192, 213, 226, 195, 199, 196, 218, 248, 255, 205, 241, 254, 230, 254, 236, 246, 234, 
                    239, 239, 194, 230, 240, 224, 220, 250, 241, 245, 251, 251, 200, 242, 194, 242, 226, 226, 243, 219, 253, 
                    246, 143, 133, 155, 140, 190, 157, 131, 157, 135, 145, 148, 136, 131, 148, 162, 132, 147, 151, 157, 157, 170, 
                    144, 169, 141, 150, 146, 132, 148, 166, 133, 155, 133, 140, 185, 167, 164, 154, 160, 133, 163, 161, 172, 178, 
                    179, 163, 164, 176, 149, 168, 180, 188, 172, 189, 171, 144, 180, 177, 182, 190, 162, 179, 158, 186, 163, 75, 
                    71, 65, 77, 109, 71, 73, 78, 73, 76, 85, 85, 101, 79, 65, 70, 81, 82, 86, 106, 74, 94, 72, 88, 123, 
                    93, 70, 80, 90, 94, 80, 118, 101, 100, 99, 96, 107, 70, 98, 123, 99, 111, 105, 101, 74, 110, 103, 96, 
                    116, 104, 125, 74, 119, 120, 114, 124, 102, 102, 98, 116, 95, 121, 98, 116, 6, 2, 12, 37, 7, 12, 9, 
                    3, 17, 6, 56, 44, 42, 46, 10, 19, 27, 23, 17, 29, 46, 16, 14, 9, 35, 6, 31, 5, 19, 4, 
                    61, 27, 60, 42, 36, 32, 42, 31, 35, 63, 54, 21, 33, 45, 51, 34, 13, 43, 44, 58, 52, 48, 58, 
                    12, 37, 51, 38, 50, 40, 30, 56, 27, 61, 59, 207, 226, 198, 223, 207, 195, 197, 201, 241, 218, 206, 213, 
                    199, 223, 235, 203, 246, 210, 214, 220, 233, 214, 200, 213, 255, 214, 195, 194, 215, 208, 209, 252, 228, 253, 
                    233, 229, 231, 235, 218, 236, 238, 246, 229, 205, 239, 228, 225, 235, 233, 254, 221, 225, 238, 246, 238, 
                    248, 246, 223, 249, 242, 243, 249, 231, 240, 164, 132, 156, 191, 143, 131, 133, 137, 164, 140, 146, 173, 
                    143, 133, 168, 140, 148, 144, 182, 150, 154, 154, 184, 146, 151, 128, 190, 158, 130, 180, 155, 155, 190, 
                    170, 161, 167, 128, 160, 168, 168, 142, 172, 163, 170, 178, 168, 175, 160, 180, 159, 183, 188, 173, 145, 
                    179, 169, 145, 188, 190, 165, 183, 190, 186, 157, 88, 78, 78, 103, 65, 75, 73, 96, 71, 87, 72, 78, 
                    66, 97, 69, 76, 86, 94, 92, 110, 87, 75, 84, 110, 70, 82, 68, 68, 69, 122, 65, 89, 126, 98, 120, 
                    101, 103, 108, 109, 121, 107, 108, 110, 78, 112, 98, 118, 99, 118, 116, 111, 84, 107, 108, 104, 95, 119, 84, 
                    98, 116, 119, 99, 113, 103, 62, 3, 9, 7, 52, 10, 30, 2, 44, 2, 13, 4, 37, 6, 10, 43, 21, 
                    15, 58, 28, 59, 18, 12, 9, 11, 61, 17, 28, 19, 52, 27, 27, 62, 42, 33, 39, 61, 6, 34, 59, 
                    35, 47, 41, 37, 5, 47, 37, 55, 59, 56, 44, 60, 44, 44, 18, 56, 53, 50, 36, 56, 32, 50, 1, 
                    59, 206, 206, 218, 207, 194, 192, 219, 228, 204, 224, 207, 207, 213, 211, 214, 208, 217, 207, 215, 203, 240, 
                    208, 240, 210, 209, 216, 249, 223, 208, 216, 241, 217, 239, 230, 237, 231, 250, 252, 202, 226, 247, 237, 228, 
                    207, 233, 215, 246, 234, 234, 254, 234, 237, 247, 250, 239, 201, 253, 208, 248, 240, 248, 240, 241, 219, 
                    133, 159, 188, 134, 133, 138, 130, 163, 141, 151, 181, 143, 130, 130, 150, 179, 159, 137, 139, 144, 145, 145, 
                    191, 146, 156, 135, 130, 158, 154, 184, 129, 129, 133, 173, 154, 168, 160, 168, 169, 130, 180, 166, 178, 167, 
                    170, 168, 179, 140, 180, 149, 189, 190, 191, 171, 181, 178, 188, 131, 191, 162, 191, 163, 189, 163, 79, 110, 
                    80, 89, 65, 65, 73, 67, 86, 80, 111, 79, 74, 94, 116, 74, 73, 82, 76, 80, 72, 90, 115, 75, 
                    87, 65, 86, 93, 89, 64, 125, 91, 73, 100, 102, 122, 122, 125, 121, 110, 118, 108, 114, 81, 116, 104, 116, 
                    96, 104, 111, 97, 79, 127, 115, 105, 120, 91, 96, 94, 126, 98, 68, 97, 101, 26, 4, 26, 29, 11, 11, 
                    60, 31, 13, 19, 5, 19, 18, 30, 51, 4, 9, 53, 23, 13, 56, 16, 9, 19, 22, 35, 5, 19, 26, 
                    30, 23, 62, 47, 50, 24, 60, 58, 26, 34, 41, 39, 49, 22, 36, 52, 52, 45, 42, 52, 24, 55, 55, 
                    42, 45, 51, 49, 20, 50, 57, 61, 51, 51, 6, 52, 196, 204, 205, 253, 193, 192, 255, 192, 195, 207, 204, 
                    243, 199, 201, 195, 192, 238, 194, 200, 220, 233, 218, 222, 249, 211, 197, 245, 195, 196, 216, 198, 231, 239, 
                    248, 248, 230, 224, 252, 233, 201, 237, 230, 243, 239, 242, 207, 229, 243, 255, 201, 253, 232, 235, 246, 238, 
                    248, 246, 218, 228, 244, 251, 196, 241, 231, 156, 142, 154, 187, 139, 155, 153, 159, 140, 134, 132, 178, 143, 
                    128, 138, 132, 142, 142, 138, 156, 141, 187, 147, 179, 157, 135, 189, 144, 130, 148, 156, 161, 162, 174, 152, 
                    187, 161, 191, 169, 191, 182, 186, 131, 160, 168, 137, 171, 177, 152, 190, 138, 188, 175, 170, 185, 174, 166, 
                    182, 180, 133, 190, 178, 134, 176, 89, 68, 93, 91, 77, 74, 98, 66, 110, 76, 78, 70, 67, 85, 97, 
                    93, 83, 72, 76, 74, 107, 81, 95, 85, 87, 80, 91, 94, 67, 67, 114, 84, 99, 103, 109, 109, 91, 127, 
                    104, 108, 118, 102, 79, 103, 86, 117, 107, 117, 127, 105, 108, 96, 87, 120, 114, 114, 96, 118, 116, 68, 102, 
                    115, 117, 97, 15, 63, 7, 63, 11, 29, 31, 4, 13, 13, 38, 0, 15, 11, 1, 1, 47, 8, 29, 11, 
                    63, 24, 25, 19, 6, 37, 17, 29, 3, 18, 60, 20, 57, 9, 45, 44, 32, 28, 41, 63, 43, 34, 44, 
                    40, 60, 34, 32, 19, 59, 55, 45, 60, 23, 44, 16, 60, 32, 52, 53, 35, 2, 63, 53, 59, 231, 202, 
                    208, 234, 193, 192, 199, 196, 199, 240, 201, 219, 195, 255, 201, 201, 244, 212, 220, 220, 240, 208, 200, 251, 221, 
                    198, 222, 213, 255, 227, 148, 253, 227, 255, 168, 222, 235, 237, 200, 204, 212, 163, 195, 237, 239, 226, 234, 241, 
                    186, 181, 214, 252, 234, 214, 200, 189, 218, 250, 228, 177, 193, 242, 246, 209, 171, 189, 200, 170, 130, 134, 137, 
                    131, 150, 195, 206, 175, 131, 147, 196, 147, 203, 178, 172, 217, 182, 150, 136, 221, 165, 150, 146, 181, 183, 161, 
                    212, 182, 166, 162, 173, 167, 186, 239, 128, 164, 160, 177, 161, 179, 191, 231, 162, 170, 168, 251, 246, 151, 155, 
                    139, 242, 156, 131, 146, 146, 166, 181, 153, 134, 155, 104, 92, 123, 101, 84, 95, 105, 103, 113, 21, 75, 121, 
                    115, 69, 97, 21, 84, 74, 74, 75, 113, 110, 117, 108, 0, 5, 67, 112, 81, 96, 82, 6, 124, 51, 
                    48, 76, 95, 104, 84, 65, 86, 75, 89, 54, 68, 126, 102, 55, 77, 118, 78, 44, 47, 73, 80, 111, 70, 
                    71, 66, 94, 115, 78, 81, 122, 57, 9, 60, 38, 8, 14, 42, 4, 9, 55, 26, 7, 80, 45, 86, 78, 
                    31, 10, 8, 41, 12, 54, 77, 39, 5, 24, 18, 34, 15, 13, 65, 20, 24, 35, 6, 62, 43, 8, 43, 
                    10, 48, 46, 51, 19, 118, 63, 28, 29, 28, 55, 14, 19, 44, 29, 21, 51, 98, 59, 98, 55, 101, 15, 26, 
                    39, 225, 204, 242, 234, 247, 232, 159, 224, 149, 203, 249, 244, 149, 221, 244, 246, 239, 221, 241, 227, 245, 210, 242, 
                    233, 129, 245, 229, 254, 252, 250, 224, 225, 233, 216, 163, 211, 220, 202, 177, 201, 227, 247, 225, 241, 244, 232, 224, 240, 
                    249, 239, 244, 240, 253, 250, 242, 238, 247, 247, 228, 254, 226, 238, 228, 240, 136, 158, 134, 141, 130, 138, 169, 155, 131, 
                    143, 149, 128, 146, 142, 139, 139, 191, 131, 136, 144, 140, 158, 136, 148, 157, 157, 180, 144, 130, 146, 145, 155, 231, 158, 
                    155, 160, 189, 188, 185, 168, 166, 162, 180, 164, 181, 178, 180, 181, 181, 169, 172, 188, 166, 175, 181, 175, 179, 167, 185, 
                    190, 184, 179, 181, 161, 79, 78, 94, 72, 66, 90, 77, 89, 75, 76, 78, 101, 106, 78, 71, 64, 84, 72, 
                    93, 25, 80, 80, 72, 29, 65, 67, 85, 82, 95, 81, 93, 80, 110, 37, 97, 125, 107, 98, 109, 120, 118, 
                    108, 45, 119, 99, 117, 119, 108, 117, 117, 123, 113, 123, 124, 119, 120, 118, 62, 121, 127, 117, 127, 113, 118, 1, 14, 
                    12, 68, 1, 26, 24, 14, 10, 6, 3, 10, 9, 18, 16, 72, 9, 30, 12, 26, 17, 18, 17, 24, 28, 
                    7, 19, 3, 19, 22, 0, 28, 37, 37, 44, 40, 58, 42, 47, 63, 39, 34, 52, 46, 52, 106, 32, 44, 
                    41, 43, 52, 56, 39, 49, 61, 48, 55, 55, 57, 34, 38, 59, 53, 44, 196, 202, 197, 204, 201, 202, 216, 
                    206, 205, 205, 212, 196, 200, 211, 200, 192, 212, 220, 204, 209, 217, 218, 200, 222, 221, 221, 196, 212, 216, 195, 
                    192, 204, 250, 238, 239, 236, 250, 234, 248, 236, 229, 228, 229, 245, 234, 230, 247, 241, 247, 244, 252, 240, 248, 
                    246, 249, 249, 254, 252, 243, 250, 242, 254, 231, 246, 133, 157, 141, 155, 151, 158, 153, 130, 150, 130, 205, 128, 
                    144, 134, 141, 137, 155, 153, 148, 156, 211, 157, 133, 137, 151, 128, 129, 132, 153, 131, 149, 216, 191, 184, 173, 
                    173, 227, 173, 181, 185, 167, 176, 176, 179, 163, 163, 161, 166, 191, 168, 171, 182, 172, 242, 175, 184, 166, 161, 
                    181, 162, 185, 162, 166, 182, 79, 95, 81, 89, 75, 92, 67, 88, 80, 64, 69, 82, 83, 68, 71, 64, 73, 
                    72, 87, 75, 19, 76, 89, 73, 65, 70, 64, 65, 89, 69, 64, 80, 110, 103, 103, 106, 101, 121, 105, 127, 
                    113, 106, 111, 111, 43, 111, 109, 118, 110, 116, 106, 96, 104, 122, 110, 110, 123, 124, 126, 60, 120, 118, 121, 
                    112, 28, 14, 26, 26, 7, 0, 2, 64, 17, 6, 20, 13, 15, 9, 15, 74, 87, 86, 85, 84, 83, 82, 
                    81, 80, 95, 94, 93, 92, 91, 90, 89, 88, 103, 107, 27, 61, 47, 61, 56, 40, 38, 121, 96, 97, 107, 
                    106, 105, 104, 119, 118, 117, 116, 115, 114, 113, 112, 127, 126, 125, 124, 123, 122, 121, 120, 135, 134, 133, 132, 131, 130, 
                    129, 128, 143, 142, 141, 140, 139, 138, 132, 227, 211, 213, 209, 202, 214, 218, 216, 135, 146, 147, 157, 156, 155, 154, 153, 
                    152, 167, 166, 165, 164, 163, 162, 161, 160, 175, 174, 173, 238, 232, 212, 240, 247, 255, 250, 245, 216, 232, 254, 245, 241, 
                    243, 241, 252, 244, 218, 248, 247, 244, 158, 130, 135, 135, 131, 154, 159, 153, 207, 129, 133, 204, 133, 143, 129, 134, 145, 
                    158, 156, 212, 151, 145, 145, 136, 129, 135, 221, 147, 147, 218, 151, 157, 175, 168, 163, 172, 170, 226, 163, 184, 182, 184, 
                    240, 188, 189, 246, 185, 190, 234, 166, 245, 244, 243, 242, 167, 237, 175, 168, 226, 172, 173, 231, 169, 248, 7, 6, 5, 82, 
                    30, 82, 79, 66, 77, 72, 73, 68, 85, 70, 71, 81, 83, 77, 93, 85, 81, 92, 87, 81, 93, 80, 91, 
                    66, 85, 88, 68, 80, 110, 110, 120, 125, 102, 96, 123, 99, 103, 113, 116, 104, 107, 98, 107, 112, 110, 119, 119, 
                    122, 117, 107, 115, 118, 119, 125, 124, 126, 117, 124, 96, 108, 26, 14, 1, 7, 8, 6, 2, 4, 22, 6, 
                    19, 4, 5, 8, 10, 1, 87, 50, 30, 84, 44, 30, 18, 26, 23, 55, 49, 39, 0, 18, 6, 6, 35, 
                    36, 38, 100, 45, 32, 34, 57, 48, 44, 44, 34, 46, 34, 39, 46, 53, 46, 44, 116, 55, 49, 113, 45, 
                    62, 50, 51, 52, 35, 39, 48, 52, 222, 206, 218, 204, 221, 218, 193, 204, 192, 207, 197, 140, 211, 215, 200, 
                    202, 219, 223, 249, 218, 221, 218, 204, 201, 159, 225, 209, 223, 209, 210, 199, 215, 243, 255, 237, 250, 195, 220, 
                    161, 204, 247, 247, 232, 238, 244, 170, 210, 236, 251, 200, 253, 235, 232, 250, 238, 212, 219, 192, 226, 244, 229, 
                    231, 251, 251, 153, 142, 140, 140, 157, 140, 158, 132, 146, 151, 137, 142, 136, 151, 150, 138, 138, 152, 151, 149, 
                    146, 154, 159, 137, 155, 156, 158, 130, 131, 135, 132, 154, 184, 191, 173, 173, 227, 189, 169, 189, 173, 177, 180, 
                    236, 181, 162, 176, 181, 168, 180, 168, 170, 170, 190, 168, 181, 166, 167, 160, 162, 190, 163, 160, 165, 16, 4, 
                    7, 65, 90, 91, 92, 94, 24, 12, 15, 98, 73, 73, 80, 64, 84, 79, 21, 117, 91, 81, 91, 73, 
                    90, 104, 75, 1, 75, 106, 20, 78, 59, 118, 40, 65, 90, 91, 92, 34, 121, 49, 125, 122, 53, 122, 127, 
                    53, 103, 33, 56, 98, 47, 98, 103, 47, 111, 67, 69, 69, 81, 82, 64, 110, 88, 22, 19, 89, 19, 79, 
                    23, 92, 31, 24, 82, 28, 51, 20, 1, 23, 87, 58, 31, 28, 16, 11, 92, 85, 55, 5, 17, 29, 3, 
                    22, 0, 28, 37, 37, 104, 5, 39, 44, 41, 35, 49, 38, 105, 58, 118, 58, 108, 121, 33, 107, 37, 
                    103, 5, 36, 108, 32, 15, 122, 25, 55, 31, 49, 121, 24, 203, 223, 203, 193, 142, 131, 239, 194, 204, 215, 
                    197, 207, 210, 138, 240, 220, 202, 222, 219, 209, 223, 205, 207, 216, 198, 142, 253, 250, 245, 248, 248, 241, 207, 
                    199, 205, 221, 203, 194, 195, 219, 199, 214, 206, 205, 201, 196, 207, 198, 219, 213, 219, 220, 210, 202, 204, 209, 
                    221, 210, 212, 210, 222, 210, 215, 222, 163, 165, 171, 161, 171, 172, 167, 162, 183, 183, 163, 174, 182, 190, 144, 
                    128, 130, 143, 215, 129, 147, 147, 199, 221, 145, 155, 145, 131, 133, 146, 128, 200, 142, 174, 187, 189, 167, 161, 
                    173, 185, 171, 172, 174, 142, 176, 162, 182, 178, 168, 178, 172, 188, 152, 139, 152, 184, 162, 167, 184, 133, 164, 
                    182, 186, 166, 70, 74, 92, 76, 72, 105, 69, 65, 71, 3, 67, 78, 72, 83, 65, 75, 78, 27, 79, 
                    88, 77, 31, 81, 82, 86, 90, 86, 88, 83, 83, 24, 21, 122, 103, 109, 104, 125, 106, 44, 127, 103, 114, 
                    117, 100, 117, 115, 36, 96, 116, 111, 113, 107, 123, 63, 127, 114, 124, 103, 117, 127, 98, 57, 92, 80, 43, 47, 36, 
                    38, 45, 36, 56, 4, 15, 6, 15, 20, 18, 52, 1, 6, 21, 21, 28, 84, 5, 79, 1, 52, 28, 21, 
                    25, 31, 31, 3, 17, 7, 47, 56, 56, 38, 32, 60, 41, 2, 18, 23, 9, 14, 8, 20, 20, 23, 21, 
                    11, 30, 16, 16, 27, 56, 45, 32, 60, 32, 55, 63, 57, 48, 57, 195, 198, 193, 221, 192, 221, 201, 222, 
                    215, 207, 212, 210, 201, 193, 194, 214, 223, 207, 217, 213, 210, 207, 206, 210, 194, 195, 194, 222, 198, 217, 213, 
                    216, 239, 219, 218, 198, 222, 223, 205, 217, 193, 203, 240, 243, 233, 247, 225, 247, 238, 226, 237, 233, 250, 254, 
                    232, 248, 225, 246, 228, 173, 168, 229, 241, 248, 133, 157, 141, 172, 186, 142, 139, 191, 167, 179, 175, 179, 178, 
                    180, 161, 164, 168, 184, 176, 138, 155, 158, 142, 158, 154, 129, 149, 128, 131, 146, 135, 129, 168, 170, 187, 160, 
                    173, 188, 169, 172, 176, 160, 168, 178, 163, 171, 161, 166, 174, 172, 176, 188, 172, 186, 179, 175, 190, 186, 187, 
                    180, 186, 190, 160, 176, 88, 74, 68, 74, 65, 65, 88, 76, 75, 77, 83, 116, 104, 100, 108, 96, 121, 112, 
                    119, 108, 106, 115, 83, 94, 89, 30, 100, 94, 93, 82, 90, 96, 90, 79, 73, 93, 75, 89, 73, 95, 81, 
                    74, 79, 79, 43, 68, 75, 75, 78, 73, 87, 85, 124, 102, 104, 120, 97, 62, 101, 97, 122, 120, 117, 113, 
                    15, 15, 4, 8, 29, 27, 65, 14, 10, 22, 14, 10, 75, 20, 5, 19, 31, 31, 8, 28, 12, 28, 25, 
                    19, 6, 94, 5, 1, 26, 24, 21, 17, 47, 47, 33, 61, 38, 38, 56, 25, 42, 38, 96, 44, 35, 51, 
                    44, 42, 62, 123, 55, 43, 126, 48, 44, 56, 32, 50, 36, 56, 57, 57, 116, 60, 217, 139, 198, 198, 218, 
                    143, 197, 192, 210, 207, 197, 204, 195, 201, 208, 192, 222, 149, 200, 203, 209, 207, 217, 207, 198, 202, 210, 212, 222, 214, 
                    194, 220, 229, 249, 227, 236, 235, 255, 237, 225, 235, 245, 229, 171, 234, 232, 231, 238, 243, 245, 254, 246, 233, 237, 245, 
                    233, 247, 229, 245, 227, 229, 254, 251, 251, 199, 159, 154, 140, 139, 156, 149, 131, 129, 206, 148, 142, 141, 130, 138, 150, 
                    131, 149, 155, 212, 157, 144, 144, 145, 151, 144, 132, 152, 153, 153, 135, 140, 164, 168, 229, 165, 171, 185, 169, 161, 180, 
                    166, 178, 178, 175, 168, 170, 172, 175, 171, 180, 182, 191, 187, 241, 173, 160, 188, 183, 163, 179, 164, 167, 166, 66, 74, 
                    90, 76, 74, 74, 84, 78, 78, 86, 83, 72, 80, 66, 72, 74, 89, 80, 93, 87, 74, 77, 69, 94, 90, 
                    86, 83, 90, 89, 66, 64, 86, 98, 110, 107, 98, 97, 122, 120, 32, 97, 107, 101, 98, 109, 110, 106, 102, 114, 
                    126, 123, 114, 113, 106, 104, 48, 103, 125, 124, 126, 117, 124, 113, 113, 71, 8, 0, 12, 13, 4, 5, 3, 14, 12, 3, 
                    10, 3, 3, 73, 6, 18, 30, 27, 18, 17, 10, 8, 13, 0, 28, 0, 63, 23, 26, 17, 6, 106, 34, 
                    59, 105, 39, 33, 58, 44, 46, 42, 36, 109, 102, 36, 43, 48, 54, 63, 120, 55, 49, 43, 124, 63, 55, 115, 62, 
                    36, 58, 59, 122
            };
            // Unmasks each byte by its position: the mask at index i is the low eight bits of i
            // XORed with 170. The pattern repeats every 256 bytes, so indexes 1, 257 and 513 all
            // use mask 171, and indexes 0, 256 and 512 all use 170. The loop must finish before
            // any Decode call, which the static constructor guarantees.
            for (int i = 0; (i < EncodedData.Length); i = (i + 1)) {
                // EncodedData[i] ^ i is computed as an int, so once i reaches 256 the intermediate
                // value can exceed 255. The byte cast keeps only the low eight bits, and that is
                // why only i mod 256 matters. XOR is its own inverse, so running this loop a
                // second time would bring back the masked bytes.
                EncodedData[i] = ((byte)((EncodedData[i] ^ i) ^ 170));
            }
        }
            
        /// <summary>
        /// All the getters share this method: index picks the cache slot, and ofs and cnt pick the
        /// byte range. cnt counts bytes, not characters, so a range made of multi-byte UTF-8
        /// sequences gives fewer characters than cnt; six bytes of three-byte sequences, for
        /// example, give a two-character string.
        /// </summary>
        private static string Decode(int index, int ofs, int cnt) {
            // Throws ArgumentOutOfRangeException if ofs or cnt is negative or if ofs plus cnt
            // passes the end of EncodedData, and nothing is cached in that case. A cnt of 0
            // returns an empty string. Bytes that are not valid UTF-8 become U+FFFD rather than
            // causing an error, because Encoding.UTF8 uses replacement fallback.
            string val = System.Text.Encoding.UTF8.GetString(EncodedData, ofs, cnt);
            // The string is stored before it is returned, so the next call of the same getter
            // takes the cached value. There is no lock, so two threads making the first call at
            // the same time can both decode and both store. Each thread gets an equal string, and
            // the slot keeps whichever write landed last.
            CachedStrings[index] = val;
            // Returns the same instance it just cached, so a getter's first call and its later
            // calls normally hand back one object. The exception is a concurrent first call that
            // stored a different, equal instance afterwards.
            return val;
        }
            
        /// <summary>
        /// Every getter follows this pattern: ?? returns the cached slot when it is non-null and
        /// only otherwise calls Decode. Slot 0 covers bytes 0 to 14, which is 15 bytes, so the next
        /// range starts at offset 15.
        /// </summary>
        public static string GetString0() {
            return (CachedStrings[0] ?? (Decode(0, 0, 15)));
        }
            
        /// <summary>
        /// Covers 42 bytes from offset 15, ending at index 56. GetString2 picks up at 57, which is
        /// 15 plus 42. The first byte here uses unmask mask 15 XOR 170, which is 165.
        /// </summary>
        public static string GetString1() {
            return (CachedStrings[1] ?? (Decode(1, 15, 42)));
        }
            
        /// <summary>
        /// Nine bytes from 57 to 65; 57 plus 9 gives 66, where GetString3 begins.
        /// </summary>
        public static string GetString2() {
            return (CachedStrings[2] ?? (Decode(2, 57, 9)));
        }
            
        /// <summary>
        /// Covers 25 bytes from 66 through 90. The next getter starts at 91, the first of several
        /// one-byte ranges.
        /// </summary>
        public static string GetString3() {
            return (CachedStrings[3] ?? (Decode(3, 66, 25)));
        }
            
        /// <summary>
        /// A one-byte range at offset 91. A single byte below 128 decodes to one character, while a
        /// lone byte of 128 or more is not a full UTF-8 sequence and would become U+FFFD.
        /// </summary>
        public static string GetString4() {
            return (CachedStrings[4] ?? (Decode(4, 91, 1)));
        }
            
        /// <summary>
        /// Another one-byte range, at offset 92, right after GetString4's byte.
        /// </summary>
        public static string GetString5() {
            return (CachedStrings[5] ?? (Decode(5, 92, 1)));
        }
            
        /// <summary>
        /// Eight bytes from 93 through 100; GetString7 begins at 101.
        /// </summary>
        public static string GetString6() {
            return (CachedStrings[6] ?? (Decode(6, 93, 8)));
        }
            
        /// <summary>
        /// Five bytes, offsets 101 to 105, leaving 106 for GetString8.
        /// </summary>
        public static string GetString7() {
            return (CachedStrings[7] ?? (Decode(7, 101, 5)));
        }
            
        /// <summary>
        /// From this getter to GetString23, ranges alternate between one byte and three bytes: 106
        /// is one byte, 107 to 109 is three, 110 is one, and so on, ending at 137.
        /// </summary>
        public static string GetString8() {
            return (CachedStrings[8] ?? (Decode(8, 106, 1)));
        }
            
        /// <summary>
        /// The three-byte step in the alternation: 107, 108 and 109, with the next single byte at
        /// 110.
        /// </summary>
        public static string GetString9() {
            return (CachedStrings[9] ?? (Decode(9, 107, 3)));
        }
            
        public static string GetString10() {
            return (CachedStrings[10] ?? (Decode(10, 110, 1)));
        }
            
        /// <summary>
        /// Three bytes at 111 to 113; offset 111 plus 3 gives 114 for GetString12.
        /// </summary>
        public static string GetString11() {
            return (CachedStrings[11] ?? (Decode(11, 111, 3)));
        }
            
        public static string GetString12() {
            return (CachedStrings[12] ?? (Decode(12, 114, 1)));
        }
            
        /// <summary>
        /// Three bytes from 115 to 117, followed by GetString14's single byte at 118.
        /// </summary>
        public static string GetString13() {
            return (CachedStrings[13] ?? (Decode(13, 115, 3)));
        }
            
        public static string GetString14() {
            return (CachedStrings[14] ?? (Decode(14, 118, 1)));
        }
            
        /// <summary>
        /// Bytes 119 to 121; GetString16 takes the single byte at 122.
        /// </summary>
        public static string GetString15() {
            return (CachedStrings[15] ?? (Decode(15, 119, 3)));
        }
            
        public static string GetString16() {
            return (CachedStrings[16] ?? (Decode(16, 122, 1)));
        }
            
        /// <summary>
        /// Three bytes from 123 to 125, after which GetString18 reads offset 126 alone.
        /// </summary>
        public static string GetString17() {
            return (CachedStrings[17] ?? (Decode(17, 123, 3)));
        }
            
        public static string GetString18() {
            return (CachedStrings[18] ?? (Decode(18, 126, 1)));
        }
            
        /// <summary>
        /// Covers 127, 128 and 129. Index 128 uses unmask mask 128 XOR 170, which is 42, showing
        /// how the mask changes with position even inside one string.
        /// </summary>
        public static string GetString19() {
            return (CachedStrings[19] ?? (Decode(19, 127, 3)));
        }
            
        public static string GetString20() {
            return (CachedStrings[20] ?? (Decode(20, 130, 1)));
        }
            
        /// <summary>
        /// Three bytes at 131 to 133; GetString22 then takes 134.
        /// </summary>
        public static string GetString21() {
            return (CachedStrings[21] ?? (Decode(21, 131, 3)));
        }
            
        public static string GetString22() {
            return (CachedStrings[22] ?? (Decode(22, 134, 1)));
        }
            
        /// <summary>
        /// Last of the alternating run: 135 to 137, so GetString24 starts at 138.
        /// </summary>
        public static string GetString23() {
            return (CachedStrings[23] ?? (Decode(23, 135, 3)));
        }
            
        /// <summary>
        /// Six bytes from 138 to 143. It ends exactly where the zero-length range of GetString25
        /// sits.
        /// </summary>
        public static string GetString24() {
            return (CachedStrings[24] ?? (Decode(24, 138, 6)));
        }
            
        /// <summary>
        /// Count 0 reads no bytes and returns an empty string. A zero-length range takes up no
        /// space, so GetString26 also starts at offset 144. The empty result is non-null, so the
        /// first call caches it like any other value and later calls skip Decode.
        /// </summary>
        public static string GetString25() {
            return (CachedStrings[25] ?? (Decode(25, 144, 0)));
        }
            
        /// <summary>
        /// Forty-three bytes starting at 144, the same offset as GetString25's empty range, and
        /// ending at 186; 144 plus 43 gives 187.
        /// </summary>
        public static string GetString26() {
            return (CachedStrings[26] ?? (Decode(26, 144, 43)));
        }
            
        /// <summary>
        /// Eleven bytes from 187 to 197, which leaves 198 for GetString28.
        /// </summary>
        public static string GetString27() {
            return (CachedStrings[27] ?? (Decode(27, 187, 11)));
        }
            
        /// <summary>
        /// Twelve bytes, offsets 198 through 209.
        /// </summary>
        public static string GetString28() {
            return (CachedStrings[28] ?? (Decode(28, 198, 12)));
        }
            
        /// <summary>
        /// Just two bytes, 210 and 211. Two bytes may decode to one character if they form a single
        /// two-byte UTF-8 sequence, or to two characters if both are below 128.
        /// </summary>
        public static string GetString29() {
            return (CachedStrings[29] ?? (Decode(29, 210, 2)));
        }
            
        /// <summary>
        /// Seven bytes from 212 through 218.
        /// </summary>
        public static string GetString30() {
            return (CachedStrings[30] ?? (Decode(30, 212, 7)));
        }
            
        /// <summary>
        /// Ten bytes, 219 to 228; GetString32 starts at 229.
        /// </summary>
        public static string GetString31() {
            return (CachedStrings[31] ?? (Decode(31, 219, 10)));
        }
            
        /// <summary>
        /// Fifteen bytes from 229 up to 243.
        /// </summary>
        public static string GetString32() {
            return (CachedStrings[32] ?? (Decode(32, 229, 15)));
        }
            
        /// <summary>
        /// Twelve bytes from 244 to 255, ending just before the 256 boundary where the unmask mask
        /// pattern starts over.
        /// </summary>
        public static string GetString33() {
            return (CachedStrings[33] ?? (Decode(33, 244, 12)));
        }
            
        /// <summary>
        /// Starts at 256, where the unmask mask returns to 170, the same as at index 0, because
        /// only i mod 256 affects it. Nine bytes, 256 to 264.
        /// </summary>
        public static string GetString34() {
            return (CachedStrings[34] ?? (Decode(34, 256, 9)));
        }
            
        /// <summary>
        /// Eighteen bytes from 265 to 282.
        /// </summary>
        public static string GetString35() {
            return (CachedStrings[35] ?? (Decode(35, 265, 18)));
        }
            
        /// <summary>
        /// Nineteen bytes, 283 through 301; 283 plus 19 gives 302.
        /// </summary>
        public static string GetString36() {
            return (CachedStrings[36] ?? (Decode(36, 283, 19)));
        }
            
        public static string GetString37() {
            return (CachedStrings[37] ?? (Decode(37, 302, 6)));
        }
            
        /// <summary>
        /// Seventeen bytes from 308 up to 324.
        /// </summary>
        public static string GetString38() {
            return (CachedStrings[38] ?? (Decode(38, 308, 17)));
        }
            
        public static string GetString39() {
            return (CachedStrings[39] ?? (Decode(39, 325, 9)));
        }
            
        /// <summary>
        /// Eight bytes from 334 to 341, then GetString41 covers 342 to 356.
        /// </summary>
        public static string GetString40() {
            return (CachedStrings[40] ?? (Decode(40, 334, 8)));
        }
            
        public static string GetString41() {
            return (CachedStrings[41] ?? (Decode(41, 342, 15)));
        }
            
        /// <summary>
        /// Eleven bytes at 357 to 367.
        /// </summary>
        public static string GetString42() {
            return (CachedStrings[42] ?? (Decode(42, 357, 11)));
        }
            
        /// <summary>
        /// Twenty bytes from 368 through 387.
        /// </summary>
        public static string GetString43() {
            return (CachedStrings[43] ?? (Decode(43, 368, 20)));
        }
            
        public static string GetString44() {
            return (CachedStrings[44] ?? (Decode(44, 388, 5)));
        }
            
        /// <summary>
        /// Four bytes, 393 to 396, between GetString44's five and GetString46's nine.
        /// </summary>
        public static string GetString45() {
            return (CachedStrings[45] ?? (Decode(45, 393, 4)));
        }
            
        public static string GetString46() {
            return (CachedStrings[46] ?? (Decode(46, 397, 9)));
        }
            
        /// <summary>
        /// Four bytes from 406 to 409.
        /// </summary>
        public static string GetString47() {
            return (CachedStrings[47] ?? (Decode(47, 406, 4)));
        }
            
        public static string GetString48() {
            return (CachedStrings[48] ?? (Decode(48, 410, 9)));
        }
            
        /// <summary>
        /// Three bytes at 419 to 421, followed by a single byte at 422 for GetString50.
        /// </summary>
        public static string GetString49() {
            return (CachedStrings[49] ?? (Decode(49, 419, 3)));
        }
            
        public static string GetString50() {
            return (CachedStrings[50] ?? (Decode(50, 422, 1)));
        }
            
        /// <summary>
        /// Twelve bytes from 423 to 434.
        /// </summary>
        public static string GetString51() {
            return (CachedStrings[51] ?? (Decode(51, 423, 12)));
        }
            
        public static string GetString52() {
            return (CachedStrings[52] ?? (Decode(52, 435, 3)));
        }
            
        /// <summary>
        /// Three bytes, 438 to 440, the second of two three-byte ranges in a row that start at 435.
        /// </summary>
        public static string GetString53() {
            return (CachedStrings[53] ?? (Decode(53, 438, 3)));
        }
            
        public static string GetString54() {
            return (CachedStrings[54] ?? (Decode(54, 441, 6)));
        }
            
        /// <summary>
        /// Four bytes from 447 to 450; GetString56 starts at 451.
        /// </summary>
        public static string GetString55() {
            return (CachedStrings[55] ?? (Decode(55, 447, 4)));
        }
            
        /// <summary>
        /// Twenty-eight bytes from 451 through 478.
        /// </summary>
        public static string GetString56() {
            return (CachedStrings[56] ?? (Decode(56, 451, 28)));
        }
            
        public static string GetString57() {
            return (CachedStrings[57] ?? (Decode(57, 479, 18)));
        }
            
        /// <summary>
        /// Twenty bytes from 497 to 516. Offset 512 falls inside this range, where the mask is back
        /// to 170 again.
        /// </summary>
        public static string GetString58() {
            return (CachedStrings[58] ?? (Decode(58, 497, 20)));
        }
            
        public static string GetString59() {
            return (CachedStrings[59] ?? (Decode(59, 517, 26)));
        }
            
        /// <summary>
        /// Nineteen bytes, 543 to 561.
        /// </summary>
        public static string GetString60() {
            return (CachedStrings[60] ?? (Decode(60, 543, 19)));
        }
            
        public static string GetString61() {
            return (CachedStrings[61] ?? (Decode(61, 562, 16)));
        }
            
        /// <summary>
        /// Twenty-five bytes from 578 to 602, then GetString63 continues at 603.
        /// </summary>
        public static string GetString62() {
            return (CachedStrings[62] ?? (Decode(62, 578, 25)));
        }
            
        public static string GetString63() {
            return (CachedStrings[63] ?? (Decode(63, 603, 16)));
        }
            
        /// <summary>
        /// Thirteen bytes from 619 to 631.
        /// </summary>
        public static string GetString64() {
            return (CachedStrings[64] ?? (Decode(64, 619, 13)));
        }
            
        public static string GetString65() {
            return (CachedStrings[65] ?? (Decode(65, 632, 14)));
        }
            
        /// <summary>
        /// Twenty bytes, 646 through 665.
        /// </summary>
        public static string GetString66() {
            return (CachedStrings[66] ?? (Decode(66, 646, 20)));
        }
            
        public static string GetString67() {
            return (CachedStrings[67] ?? (Decode(67, 666, 23)));
        }
            
        /// <summary>
        /// Twenty-two bytes from 689 to 710.
        /// </summary>
        public static string GetString68() {
            return (CachedStrings[68] ?? (Decode(68, 689, 22)));
        }
            
        /// <summary>
        /// Thirty-two bytes, 711 to 742, one of the longer ranges in the first thousand bytes.
        /// </summary>
        public static string GetString69() {
            return (CachedStrings[69] ?? (Decode(69, 711, 32)));
        }
            
        public static string GetString70() {
            return (CachedStrings[70] ?? (Decode(70, 743, 19)));
        }
            
        /// <summary>
        /// Seventeen bytes from 762 up to 778.
        /// </summary>
        public static string GetString71() {
            return (CachedStrings[71] ?? (Decode(71, 762, 17)));
        }
            
        public static string GetString72() {
            return (CachedStrings[72] ?? (Decode(72, 779, 25)));
        }
            
        /// <summary>
        /// Twenty-five bytes from 804 to 828; GetString72 just before it is also 25 bytes, from
        /// 779.
        /// </summary>
        public static string GetString73() {
            return (CachedStrings[73] ?? (Decode(73, 804, 25)));
        }
            
        public static string GetString74() {
            return (CachedStrings[74] ?? (Decode(74, 829, 22)));
        }
            
        /// <summary>
        /// Eighteen bytes, 851 to 868.
        /// </summary>
        public static string GetString75() {
            return (CachedStrings[75] ?? (Decode(75, 851, 18)));
        }
            
        public static string GetString76() {
            return (CachedStrings[76] ?? (Decode(76, 869, 13)));
        }
            
        /// <summary>
        /// Twenty-one bytes from 882 through 902.
        /// </summary>
        public static string GetString77() {
            return (CachedStrings[77] ?? (Decode(77, 882, 21)));
        }
            
        public static string GetString78() {
            return (CachedStrings[78] ?? (Decode(78, 903, 15)));
        }
            
        /// <summary>
        /// Twenty-five bytes, 918 to 942.
        /// </summary>
        public static string GetString79() {
            return (CachedStrings[79] ?? (Decode(79, 918, 25)));
        }
            
        public static string GetString80() {
            return (CachedStrings[80] ?? (Decode(80, 943, 17)));
        }
            
        /// <summary>
        /// Twenty-three bytes from 960 to 982, the same length as GetString82, which follows at
        /// 983.
        /// </summary>
        public static string GetString81() {
            return (CachedStrings[81] ?? (Decode(81, 960, 23)));
        }
            
        public static string GetString82() {
            return (CachedStrings[82] ?? (Decode(82, 983, 23)));
        }
            
        /// <summary>
        /// Twenty-seven bytes from 1006 through 1032. Offset 1024 inside it is a multiple of 256,
        /// so the mask there is 170.
        /// </summary>
        public static string GetString83() {
            return (CachedStrings[83] ?? (Decode(83, 1006, 27)));
        }
            
        public static string GetString84() {
            return (CachedStrings[84] ?? (Decode(84, 1033, 25)));
        }
            
        /// <summary>
        /// Twenty-three bytes at 1058 to 1080.
        /// </summary>
        public static string GetString85() {
            return (CachedStrings[85] ?? (Decode(85, 1058, 23)));
        }
            
        public static string GetString86() {
            return (CachedStrings[86] ?? (Decode(86, 1081, 26)));
        }
            
        /// <summary>
        /// Twenty-five bytes from 1107 to 1131; GetString88 is also 25 bytes and starts at 1132.
        /// </summary>
        public static string GetString87() {
            return (CachedStrings[87] ?? (Decode(87, 1107, 25)));
        }
            
        public static string GetString88() {
            return (CachedStrings[88] ?? (Decode(88, 1132, 25)));
        }
            
        /// <summary>
        /// Twenty-one bytes from 1157 to 1177.
        /// </summary>
        public static string GetString89() {
            return (CachedStrings[89] ?? (Decode(89, 1157, 21)));
        }
            
        /// <summary>
        /// Thirty-one bytes, 1178 through 1208.
        /// </summary>
        public static string GetString90() {
            return (CachedStrings[90] ?? (Decode(90, 1178, 31)));
        }
            
        public static string GetString91() {
            return (CachedStrings[91] ?? (Decode(91, 1209, 20)));
        }
            
        /// <summary>
        /// Twelve bytes from 1229 to 1240.
        /// </summary>
        public static string GetString92() {
            return (CachedStrings[92] ?? (Decode(92, 1229, 12)));
        }
            
        public static string GetString93() {
            return (CachedStrings[93] ?? (Decode(93, 1241, 14)));
        }
            
        /// <summary>
        /// Twelve bytes at 1255 to 1266, the same length as GetString92.
        /// </summary>
        public static string GetString94() {
            return (CachedStrings[94] ?? (Decode(94, 1255, 12)));
        }
            
        public static string GetString95() {
            return (CachedStrings[95] ?? (Decode(95, 1267, 27)));
        }
            
        /// <summary>
        /// Thirty-four bytes from 1294 to 1327, longer than any range before it except GetString1's
        /// 42 and GetString26's 43.
        /// </summary>
        public static string GetString96() {
            return (CachedStrings[96] ?? (Decode(96, 1294, 34)));
        }
            
        /// <summary>
        /// Thirty bytes, 1328 to 1357.
        /// </summary>
        public static string GetString97() {
            return (CachedStrings[97] ?? (Decode(97, 1328, 30)));
        }
            
        public static string GetString98() {
            return (CachedStrings[98] ?? (Decode(98, 1358, 18)));
        }
            
        /// <summary>
        /// Six bytes from 1376 to 1381, a short range between longer neighbours.
        /// </summary>
        public static string GetString99() {
            return (CachedStrings[99] ?? (Decode(99, 1376, 6)));
        }
            
        public static string GetString100() {
            return (CachedStrings[100] ?? (Decode(100, 1382, 23)));
        }
            
        /// <summary>
        /// Twenty-seven bytes from 1405 through 1431.
        /// </summary>
        public static string GetString101() {
            return (CachedStrings[101] ?? (Decode(101, 1405, 27)));
        }
            
        public static string GetString102() {
            return (CachedStrings[102] ?? (Decode(102, 1432, 13)));
        }
            
        /// <summary>
        /// Twenty-three bytes from 1445 to 1467.
        /// </summary>
        public static string GetString103() {
            return (CachedStrings[103] ?? (Decode(103, 1445, 23)));
        }
            
        public static string GetString104() {
            return (CachedStrings[104] ?? (Decode(104, 1468, 17)));
        }
            
        /// <summary>
        /// Seventeen bytes, 1485 to 1501, the same count as GetString104 before it.
        /// </summary>
        public static string GetString105() {
            return (CachedStrings[105] ?? (Decode(105, 1485, 17)));
        }
            
        public static string GetString106() {
            return (CachedStrings[106] ?? (Decode(106, 1502, 16)));
        }
            
        /// <summary>
        /// Nineteen bytes from 1518 to 1536. The range crosses 1536, a multiple of 256, where the
        /// mask resets to 170.
        /// </summary>
        public static string GetString107() {
            return (CachedStrings[107] ?? (Decode(107, 1518, 19)));
        }
            
        /// <summary>
        /// Thirty bytes from 1537 through 1566.
        /// </summary>
        public static string GetString108() {
            return (CachedStrings[108] ?? (Decode(108, 1537, 30)));
        }
            
        public static string GetString109() {
            return (CachedStrings[109] ?? (Decode(109, 1567, 12)));
        }
            
        /// <summary>
        /// Fourteen bytes at 1579 to 1592.
        /// </summary>
        public static string GetString110() {
            return (CachedStrings[110] ?? (Decode(110, 1579, 14)));
        }
            
        public static string GetString111() {
            return (CachedStrings[111] ?? (Decode(111, 1593, 21)));
        }
            
        /// <summary>
        /// Twenty-six bytes from 1614 to 1639.
        /// </summary>
        public static string GetString112() {
            return (CachedStrings[112] ?? (Decode(112, 1614, 26)));
        }
            
        /// <summary>
        /// Thirty-one bytes, 1640 to 1670.
        /// </summary>
        public static string GetString113() {
            return (CachedStrings[113] ?? (Decode(113, 1640, 31)));
        }
            
        public static string GetString114() {
            return (CachedStrings[114] ?? (Decode(114, 1671, 22)));
        }
            
        /// <summary>
        /// Twenty-two bytes from 1693 to 1714, the same length as GetString114.
        /// </summary>
        public static string GetString115() {
            return (CachedStrings[115] ?? (Decode(115, 1693, 22)));
        }
            
        public static string GetString116() {
            return (CachedStrings[116] ?? (Decode(116, 1715, 21)));
        }
            
        /// <summary>
        /// Seventeen bytes from 1736 through 1752.
        /// </summary>
        public static string GetString117() {
            return (CachedStrings[117] ?? (Decode(117, 1736, 17)));
        }
            
        public static string GetString118() {
            return (CachedStrings[118] ?? (Decode(118, 1753, 29)));
        }
            
        /// <summary>
        /// Thirty bytes, 1782 to 1811.
        /// </summary>
        public static string GetString119() {
            return (CachedStrings[119] ?? (Decode(119, 1782, 30)));
        }
            
        public static string GetString120() {
            return (CachedStrings[120] ?? (Decode(120, 1812, 23)));
        }
            
        /// <summary>
        /// Twenty bytes from 1835 to 1854; GetString122 then takes eight bytes from 1855.
        /// </summary>
        public static string GetString121() {
            return (CachedStrings[121] ?? (Decode(121, 1835, 20)));
        }
            
        public static string GetString122() {
            return (CachedStrings[122] ?? (Decode(122, 1855, 8)));
        }
            
        /// <summary>
        /// Twenty-two bytes from 1863 through 1884.
        /// </summary>
        public static string GetString123() {
            return (CachedStrings[123] ?? (Decode(123, 1863, 22)));
        }
            
        public static string GetString124() {
            return (CachedStrings[124] ?? (Decode(124, 1885, 10)));
        }
            
        /// <summary>
        /// Eighteen bytes, 1895 to 1912.
        /// </summary>
        public static string GetString125() {
            return (CachedStrings[125] ?? (Decode(125, 1895, 18)));
        }
            
        public static string GetString126() {
            return (CachedStrings[126] ?? (Decode(126, 1913, 21)));
        }
            
        /// <summary>
        /// Twenty-nine bytes from 1934 to 1962.
        /// </summary>
        public static string GetString127() {
            return (CachedStrings[127] ?? (Decode(127, 1934, 29)));
        }
            
        public static string GetString128() {
            return (CachedStrings[128] ?? (Decode(128, 1963, 27)));
        }
            
        /// <summary>
        /// Nineteen bytes from 1990 up to 2008.
        /// </summary>
        public static string GetString129() {
            return (CachedStrings[129] ?? (Decode(129, 1990, 19)));
        }
            
        public static string GetString130() {
            return (CachedStrings[130] ?? (Decode(130, 2009, 9)));
        }
            
        /// <summary>
        /// Twenty-eight bytes, 2018 to 2045. Index 2048 comes in the next range, where the mask is
        /// 170 again.
        /// </summary>
        public static string GetString131() {
            return (CachedStrings[131] ?? (Decode(131, 2018, 28)));
        }
            
        public static string GetString132() {
            return (CachedStrings[132] ?? (Decode(132, 2046, 13)));
        }
            
        /// <summary>
        /// Nine bytes from 2059 to 2067.
        /// </summary>
        public static string GetString133() {
            return (CachedStrings[133] ?? (Decode(133, 2059, 9)));
        }
            
        public static string GetString134() {
            return (CachedStrings[134] ?? (Decode(134, 2068, 11)));
        }
            
        /// <summary>
        /// Thirty bytes from 2079 through 2108.
        /// </summary>
        public static string GetString135() {
            return (CachedStrings[135] ?? (Decode(135, 2079, 30)));
        }
            
        public static string GetString136() {
            return (CachedStrings[136] ?? (Decode(136, 2109, 14)));
        }
            
        /// <summary>
        /// Twenty bytes, 2123 to 2142.
        /// </summary>
        public static string GetString137() {
            return (CachedStrings[137] ?? (Decode(137, 2123, 20)));
        }
            
        public static string GetString138() {
            return (CachedStrings[138] ?? (Decode(138, 2143, 28)));
        }
            
        /// <summary>
        /// Twenty-five bytes from 2171 to 2195.
        /// </summary>
        public static string GetString139() {
            return (CachedStrings[139] ?? (Decode(139, 2171, 25)));
        }
            
        public static string GetString140() {
            return (CachedStrings[140] ?? (Decode(140, 2196, 16)));
        }
            
        /// <summary>
        /// Twenty-three bytes from 2212 through 2234.
        /// </summary>
        public static string GetString141() {
            return (CachedStrings[141] ?? (Decode(141, 2212, 23)));
        }
            
        public static string GetString142() {
            return (CachedStrings[142] ?? (Decode(142, 2235, 21)));
        }
            
        /// <summary>
        /// Nine bytes, 2256 to 2264.
        /// </summary>
        public static string GetString143() {
            return (CachedStrings[143] ?? (Decode(143, 2256, 9)));
        }
            
        public static string GetString144() {
            return (CachedStrings[144] ?? (Decode(144, 2265, 22)));
        }
            
        /// <summary>
        /// Thirty bytes from 2287 to 2316; 2287 plus 30 gives 2317 for GetString146.
        /// </summary>
        public static string GetString145() {
            return (CachedStrings[145] ?? (Decode(145, 2287, 30)));
        }
            
        public static string GetString146() {
            return (CachedStrings[146] ?? (Decode(146, 2317, 15)));
        }
            
        /// <summary>
        /// Twenty-five bytes from 2332 through 2356.
        /// </summary>
        public static string GetString147() {
            return (CachedStrings[147] ?? (Decode(147, 2332, 25)));
        }
            
        public static string GetString148() {
            return (CachedStrings[148] ?? (Decode(148, 2357, 28)));
        }
            
        /// <summary>
        /// Thirty-eight bytes, 2385 to 2422, the longest range up to this point.
        /// </summary>
        public static string GetString149() {
            return (CachedStrings[149] ?? (Decode(149, 2385, 38)));
        }
            
        /// <summary>
        /// Four bytes at 2423 to 2426, just before the largest range in the table.
        /// </summary>
        public static string GetString150() {
            return (CachedStrings[150] ?? (Decode(150, 2423, 4)));
        }
            
        /// <summary>
        /// The largest range: 172 bytes from 2427 through 2598, ending at 2427 plus 172, which is
        /// 2599. Its bytes cycle through 172 different mask positions, so a change to any one of
        /// them affects just that byte once unmasked.
        /// </summary>
        public static string GetString151() {
            return (CachedStrings[151] ?? (Decode(151, 2427, 172)));
        }
            
        /// <summary>
        /// Four bytes from 2599 to 2602, directly after the 172-byte range.
        /// </summary>
        public static string GetString152() {
            return (CachedStrings[152] ?? (Decode(152, 2599, 4)));
        }
            
        public static string GetString153() {
            return (CachedStrings[153] ?? (Decode(153, 2603, 7)));
        }
            
        /// <summary>
        /// Ten bytes from 2610 to 2619.
        /// </summary>
        public static string GetString154() {
            return (CachedStrings[154] ?? (Decode(154, 2610, 10)));
        }
            
        public static string GetString155() {
            return (CachedStrings[155] ?? (Decode(155, 2620, 4)));
        }
            
        public static string GetString156() {
            return (CachedStrings[156] ?? (Decode(156, 2624, 6)));
        }
            
        /// <summary>
        /// Ten bytes, 2630 to 2639, followed by fourteen bytes for GetString158.
        /// </summary>
        public static string GetString157() {
            return (CachedStrings[157] ?? (Decode(157, 2630, 10)));
        }
            
        public static string GetString158() {
            return (CachedStrings[158] ?? (Decode(158, 2640, 14)));
        }
            
        public static string GetString159() {
            return (CachedStrings[159] ?? (Decode(159, 2654, 5)));
        }
            
        /// <summary>
        /// Nine bytes from 2659 to 2667.
        /// </summary>
        public static string GetString160() {
            return (CachedStrings[160] ?? (Decode(160, 2659, 9)));
        }
            
        /// <summary>
        /// Twenty-one bytes from 2668 through 2688.
        /// </summary>
        public static string GetString161() {
            return (CachedStrings[161] ?? (Decode(161, 2668, 21)));
        }
            
        public static string GetString162() {
            return (CachedStrings[162] ?? (Decode(162, 2689, 10)));
        }
            
        /// <summary>
        /// A single byte at offset 2699, squeezed between ten-byte and 22-byte ranges.
        /// </summary>
        public static string GetString163() {
            return (CachedStrings[163] ?? (Decode(163, 2699, 1)));
        }
            
        public static string GetString164() {
            return (CachedStrings[164] ?? (Decode(164, 2700, 22)));
        }
            
        /// <summary>
        /// Four bytes, 2722 to 2725.
        /// </summary>
        public static string GetString165() {
            return (CachedStrings[165] ?? (Decode(165, 2722, 4)));
        }
            
        public static string GetString166() {
            return (CachedStrings[166] ?? (Decode(166, 2726, 12)));
        }
            
        public static string GetString167() {
            return (CachedStrings[167] ?? (Decode(167, 2738, 10)));
        }
            
        /// <summary>
        /// Eleven bytes from 2748 to 2758.
        /// </summary>
        public static string GetString168() {
            return (CachedStrings[168] ?? (Decode(168, 2748, 11)));
        }
            
        public static string GetString169() {
            return (CachedStrings[169] ?? (Decode(169, 2759, 12)));
        }
            
        public static string GetString170() {
            return (CachedStrings[170] ?? (Decode(170, 2771, 7)));
        }
            
        /// <summary>
        /// Twelve bytes from 2778 through 2789; GetString169 before it is also twelve bytes.
        /// </summary>
        public static string GetString171() {
            return (CachedStrings[171] ?? (Decode(171, 2778, 12)));
        }
            
        public static string GetString172() {
            return (CachedStrings[172] ?? (Decode(172, 2790, 19)));
        }
            
        /// <summary>
        /// Eleven bytes at 2809 to 2819. Index 2816, a multiple of 256, lies inside it with mask
        /// 170.
        /// </summary>
        public static string GetString173() {
            return (CachedStrings[173] ?? (Decode(173, 2809, 11)));
        }
            
        public static string GetString174() {
            return (CachedStrings[174] ?? (Decode(174, 2820, 16)));
        }
            
        /// <summary>
        /// Fourteen bytes from 2836 to 2849.
        /// </summary>
        public static string GetString175() {
            return (CachedStrings[175] ?? (Decode(175, 2836, 14)));
        }
            
        public static string GetString176() {
            return (CachedStrings[176] ?? (Decode(176, 2850, 7)));
        }
            
        /// <summary>
        /// Fifteen bytes, 2857 through 2871.
        /// </summary>
        public static string GetString177() {
            return (CachedStrings[177] ?? (Decode(177, 2857, 15)));
        }
            
        public static string GetString178() {
            return (CachedStrings[178] ?? (Decode(178, 2872, 13)));
        }
            
        /// <summary>
        /// Twenty-one bytes from 2885 to 2905.
        /// </summary>
        public static string GetString179() {
            return (CachedStrings[179] ?? (Decode(179, 2885, 21)));
        }
            
        public static string GetString180() {
            return (CachedStrings[180] ?? (Decode(180, 2906, 16)));
        }
            
        /// <summary>
        /// Fifteen bytes from 2922 to 2936.
        /// </summary>
        public static string GetString181() {
            return (CachedStrings[181] ?? (Decode(181, 2922, 15)));
        }
            
        public static string GetString182() {
            return (CachedStrings[182] ?? (Decode(182, 2937, 12)));
        }
            
        /// <summary>
        /// Six bytes, 2949 to 2954.
        /// </summary>
        public static string GetString183() {
            return (CachedStrings[183] ?? (Decode(183, 2949, 6)));
        }
            
        public static string GetString184() {
            return (CachedStrings[184] ?? (Decode(184, 2955, 13)));
        }
            
        /// <summary>
        /// Thirteen bytes from 2968 to 2980, the same length as GetString184 just before it.
        /// </summary>
        public static string GetString185() {
            return (CachedStrings[185] ?? (Decode(185, 2968, 13)));
        }
            
        public static string GetString186() {
            return (CachedStrings[186] ?? (Decode(186, 2981, 15)));
        }
            
        /// <summary>
        /// Twelve bytes from 2996 through 3007.
        /// </summary>
        public static string GetString187() {
            return (CachedStrings[187] ?? (Decode(187, 2996, 12)));
        }
            
        public static string GetString188() {
            return (CachedStrings[188] ?? (Decode(188, 3008, 11)));
        }
            
        /// <summary>
        /// Four bytes at 3019 to 3022, then a single byte at 3023 for GetString190.
        /// </summary>
        public static string GetString189() {
            return (CachedStrings[189] ?? (Decode(189, 3019, 4)));
        }
            
        public static string GetString190() {
            return (CachedStrings[190] ?? (Decode(190, 3023, 1)));
        }
            
        /// <summary>
        /// Forty-five bytes from 3024 to 3068, followed by a 46-byte range; together they span 91
        /// bytes up to 3114.
        /// </summary>
        public static string GetString191() {
            return (CachedStrings[191] ?? (Decode(191, 3024, 45)));
        }
            
        /// <summary>
        /// Forty-six bytes, 3069 through 3114. Offset 3072 inside it is a multiple of 256, so its
        /// mask is 170.
        /// </summary>
        public static string GetString192() {
            return (CachedStrings[192] ?? (Decode(192, 3069, 46)));
        }
            
        public static string GetString193() {
            return (CachedStrings[193] ?? (Decode(193, 3115, 17)));
        }
            
        /// <summary>
        /// Eight bytes from 3132 to 3139.
        /// </summary>
        public static string GetString194() {
            return (CachedStrings[194] ?? (Decode(194, 3132, 8)));
        }
            
        public static string GetString195() {
            return (CachedStrings[195] ?? (Decode(195, 3140, 18)));
        }
            
        /// <summary>
        /// Nineteen bytes from 3158 to 3176.
        /// </summary>
        public static string GetString196() {
            return (CachedStrings[196] ?? (Decode(196, 3158, 19)));
        }
            
        /// <summary>
        /// Twenty-nine bytes, 3177 through 3205.
        /// </summary>
        public static string GetString197() {
            return (CachedStrings[197] ?? (Decode(197, 3177, 29)));
        }
            
        public static string GetString198() {
            return (CachedStrings[198] ?? (Decode(198, 3206, 7)));
        }
            
        /// <summary>
        /// Ten bytes from 3213 to 3222.
        /// </summary>
        public static string GetString199() {
            return (CachedStrings[199] ?? (Decode(199, 3213, 10)));
        }
            
        public static string GetString200() {
            return (CachedStrings[200] ?? (Decode(200, 3223, 9)));
        }
            
        /// <summary>
        /// Five bytes at 3232 to 3236, the same as GetString202, which follows at 3237.
        /// </summary>
        public static string GetString201() {
            return (CachedStrings[201] ?? (Decode(201, 3232, 5)));
        }
            
        public static string GetString202() {
            return (CachedStrings[202] ?? (Decode(202, 3237, 5)));
        }
            
        /// <summary>
        /// Seven bytes, 3242 to 3248.
        /// </summary>
        public static string GetString203() {
            return (CachedStrings[203] ?? (Decode(203, 3242, 7)));
        }
            
        public static string GetString204() {
            return (CachedStrings[204] ?? (Decode(204, 3249, 9)));
        }
            
        /// <summary>
        /// Eight bytes from 3258 to 3265, then another eight bytes for GetString206.
        /// </summary>
        public static string GetString205() {
            return (CachedStrings[205] ?? (Decode(205, 3258, 8)));
        }
            
        public static string GetString206() {
            return (CachedStrings[206] ?? (Decode(206, 3266, 8)));
        }
            
        public static string GetString207() {
            return (CachedStrings[207] ?? (Decode(207, 3274, 7)));
        }
            
        /// <summary>
        /// Eight bytes from 3281 through 3288.
        /// </summary>
        public static string GetString208() {
            return (CachedStrings[208] ?? (Decode(208, 3281, 8)));
        }
            
        public static string GetString209() {
            return (CachedStrings[209] ?? (Decode(209, 3289, 3)));
        }
            
        /// <summary>
        /// Fifteen bytes, 3292 to 3306.
        /// </summary>
        public static string GetString210() {
            return (CachedStrings[210] ?? (Decode(210, 3292, 15)));
        }
            
        public static string GetString211() {
            return (CachedStrings[211] ?? (Decode(211, 3307, 17)));
        }
            
        /// <summary>
        /// Six bytes from 3324 to 3329. Offset 3328 is a multiple of 256, so the mask there is 170.
        /// </summary>
        public static string GetString212() {
            return (CachedStrings[212] ?? (Decode(212, 3324, 6)));
        }
            
        public static string GetString213() {
            return (CachedStrings[213] ?? (Decode(213, 3330, 16)));
        }
            
        /// <summary>
        /// Thirteen bytes from 3346 through 3358.
        /// </summary>
        public static string GetString214() {
            return (CachedStrings[214] ?? (Decode(214, 3346, 13)));
        }
            
        public static string GetString215() {
            return (CachedStrings[215] ?? (Decode(215, 3359, 5)));
        }
            
        /// <summary>
        /// Thirteen bytes from 3364 to 3376.
        /// </summary>
        public static string GetString216() {
            return (CachedStrings[216] ?? (Decode(216, 3364, 13)));
        }
            
        public static string GetString217() {
            return (CachedStrings[217] ?? (Decode(217, 3377, 6)));
        }
            
        /// <summary>
        /// Three bytes, 3383 to 3385.
        /// </summary>
        public static string GetString218() {
            return (CachedStrings[218] ?? (Decode(218, 3383, 3)));
        }
            
        public static string GetString219() {
            return (CachedStrings[219] ?? (Decode(219, 3386, 19)));
        }
            
        /// <summary>
        /// Four bytes at 3405 to 3408.
        /// </summary>
        public static string GetString220() {
            return (CachedStrings[220] ?? (Decode(220, 3405, 4)));
        }
            
        public static string GetString221() {
            return (CachedStrings[221] ?? (Decode(221, 3409, 10)));
        }
            
        /// <summary>
        /// Twenty bytes from 3419 through 3438.
        /// </summary>
        public static string GetString222() {
            return (CachedStrings[222] ?? (Decode(222, 3419, 20)));
        }
            
        public static string GetString223() {
            return (CachedStrings[223] ?? (Decode(223, 3439, 8)));
        }
            
        /// <summary>
        /// Five bytes from 3447 to 3451.
        /// </summary>
        public static string GetString224() {
            return (CachedStrings[224] ?? (Decode(224, 3447, 5)));
        }
            
        public static string GetString225() {
            return (CachedStrings[225] ?? (Decode(225, 3452, 7)));
        }
            
        public static string GetString226() {
            return (CachedStrings[226] ?? (Decode(226, 3459, 8)));
        }
            
        /// <summary>
        /// Fourteen bytes from 3467 to 3480.
        /// </summary>
        public static string GetString227() {
            return (CachedStrings[227] ?? (Decode(227, 3467, 14)));
        }
            
        public static string GetString228() {
            return (CachedStrings[228] ?? (Decode(228, 3481, 21)));
        }
            
        /// <summary>
        /// Eleven bytes, 3502 to 3512, followed by two three-byte ranges at 3513 and 3516.
        /// </summary>
        public static string GetString229() {
            return (CachedStrings[229] ?? (Decode(229, 3502, 11)));
        }
            
        public static string GetString230() {
            return (CachedStrings[230] ?? (Decode(230, 3513, 3)));
        }
            
        public static string GetString231() {
            return (CachedStrings[231] ?? (Decode(231, 3516, 3)));
        }
            
        /// <summary>
        /// Thirteen bytes from 3519 through 3531.
        /// </summary>
        public static string GetString232() {
            return (CachedStrings[232] ?? (Decode(232, 3519, 13)));
        }
            
        public static string GetString233() {
            return (CachedStrings[233] ?? (Decode(233, 3532, 10)));
        }
            
        /// <summary>
        /// Twenty-one bytes from 3542 to 3562.
        /// </summary>
        public static string GetString234() {
            return (CachedStrings[234] ?? (Decode(234, 3542, 21)));
        }
            
        public static string GetString235() {
            return (CachedStrings[235] ?? (Decode(235, 3563, 4)));
        }
            
        public static string GetString236() {
            return (CachedStrings[236] ?? (Decode(236, 3567, 5)));
        }
            
        /// <summary>
        /// Five bytes from 3572 to 3576, then a single byte at 3577.
        /// </summary>
        public static string GetString237() {
            return (CachedStrings[237] ?? (Decode(237, 3572, 5)));
        }
            
        public static string GetString238() {
            return (CachedStrings[238] ?? (Decode(238, 3577, 1)));
        }
            
        /// <summary>
        /// Two bytes, 3578 and 3579.
        /// </summary>
        public static string GetString239() {
            return (CachedStrings[239] ?? (Decode(239, 3578, 2)));
        }
            
        public static string GetString240() {
            return (CachedStrings[240] ?? (Decode(240, 3580, 8)));
        }
            
        /// <summary>
        /// Two bytes at 3588 and 3589. Offset 3584, a multiple of 256, lies in GetString240's range
        /// just before this one.
        /// </summary>
        public static string GetString241() {
            return (CachedStrings[241] ?? (Decode(241, 3588, 2)));
        }
            
        public static string GetString242() {
            return (CachedStrings[242] ?? (Decode(242, 3590, 12)));
        }
            
        /// <summary>
        /// Eight bytes from 3602 to 3609.
        /// </summary>
        public static string GetString243() {
            return (CachedStrings[243] ?? (Decode(243, 3602, 8)));
        }
            
        public static string GetString244() {
            return (CachedStrings[244] ?? (Decode(244, 3610, 5)));
        }
            
        public static string GetString245() {
            return (CachedStrings[245] ?? (Decode(245, 3615, 6)));
        }
            
        /// <summary>
        /// Four bytes, 3621 to 3624.
        /// </summary>
        public static string GetString246() {
            return (CachedStrings[246] ?? (Decode(246, 3621, 4)));
        }
            
        public static string GetString247() {
            return (CachedStrings[247] ?? (Decode(247, 3625, 6)));
        }
            
        /// <summary>
        /// Twelve bytes from 3631 through 3642.
        /// </summary>
        public static string GetString248() {
            return (CachedStrings[248] ?? (Decode(248, 3631, 12)));
        }
            
        public static string GetString249() {
            return (CachedStrings[249] ?? (Decode(249, 3643, 7)));
        }
            
        /// <summary>
        /// Eight bytes from 3650 to 3657.
        /// </summary>
        public static string GetString250() {
            return (CachedStrings[250] ?? (Decode(250, 3650, 8)));
        }
            
        public static string GetString251() {
            return (CachedStrings[251] ?? (Decode(251, 3658, 4)));
        }
            
        /// <summary>
        /// Eighteen bytes from 3662 to 3679.
        /// </summary>
        public static string GetString252() {
            return (CachedStrings[252] ?? (Decode(252, 3662, 18)));
        }
            
        public static string GetString253() {
            return (CachedStrings[253] ?? (Decode(253, 3680, 11)));
        }
            
        /// <summary>
        /// Nine bytes, 3691 to 3699, followed by one-byte ranges at 3700 and 3701.
        /// </summary>
        public static string GetString254() {
            return (CachedStrings[254] ?? (Decode(254, 3691, 9)));
        }
            
        public static string GetString255() {
            return (CachedStrings[255] ?? (Decode(255, 3700, 1)));
        }
            
        public static string GetString256() {
            return (CachedStrings[256] ?? (Decode(256, 3701, 1)));
        }
            
        /// <summary>
        /// Five bytes from 3702 to 3706.
        /// </summary>
        public static string GetString257() {
            return (CachedStrings[257] ?? (Decode(257, 3702, 5)));
        }
            
        public static string GetString258() {
            return (CachedStrings[258] ?? (Decode(258, 3707, 9)));
        }
            
        /// <summary>
        /// A single byte at 3716, just before the longest range after GetString151.
        /// </summary>
        public static string GetString259() {
            return (CachedStrings[259] ?? (Decode(259, 3716, 1)));
        }
            
        /// <summary>
        /// Fifty-seven bytes from 3717 through 3773; 3717 plus 57 gives 3774, where GetString261
        /// begins.
        /// </summary>
        public static string GetString260() {
            return (CachedStrings[260] ?? (Decode(260, 3717, 57)));
        }
            
        public static string GetString261() {
            return (CachedStrings[261] ?? (Decode(261, 3774, 4)));
        }
            
        public static string GetString262() {
            return (CachedStrings[262] ?? (Decode(262, 3778, 4)));
        }
            
        /// <summary>
        /// Seven bytes from 3782 to 3788.
        /// </summary>
        public static string GetString263() {
            return (CachedStrings[263] ?? (Decode(263, 3782, 7)));
        }
            
        public static string GetString264() {
            return (CachedStrings[264] ?? (Decode(264, 3789, 10)));
        }
            
        /// <summary>
        /// Eight bytes, 3799 to 3806, the same length as GetString266, which follows at 3807.
        /// </summary>
        public static string GetString265() {
            return (CachedStrings[265] ?? (Decode(265, 3799, 8)));
        }
            
        public static string GetString266() {
            return (CachedStrings[266] ?? (Decode(266, 3807, 8)));
        }
            
        public static string GetString267() {
            return (CachedStrings[267] ?? (Decode(267, 3815, 7)));
        }
            
        /// <summary>
        /// Eight bytes from 3822 to 3829, then a one-byte range at 3830.
        /// </summary>
        public static string GetString268() {
            return (CachedStrings[268] ?? (Decode(268, 3822, 8)));
        }
            
        public static string GetString269() {
            return (CachedStrings[269] ?? (Decode(269, 3830, 1)));
        }
            
        /// <summary>
        /// Eight bytes from 3831 through 3838. Index 3840, a multiple of 256, falls in
        /// GetString271's range just after.
        /// </summary>
        public static string GetString270() {
            return (CachedStrings[270] ?? (Decode(270, 3831, 8)));
        }
            
        public static string GetString271() {
            return (CachedStrings[271] ?? (Decode(271, 3839, 5)));
        }
            
        /// <summary>
        /// Eight bytes, 3844 to 3851.
        /// </summary>
        public static string GetString272() {
            return (CachedStrings[272] ?? (Decode(272, 3844, 8)));
        }
            
        public static string GetString273() {
            return (CachedStrings[273] ?? (Decode(273, 3852, 6)));
        }
            
        /// <summary>
        /// Seven bytes from 3858 to 3864.
        /// </summary>
        public static string GetString274() {
            return (CachedStrings[274] ?? (Decode(274, 3858, 7)));
        }
            
        public static string GetString275() {
            return (CachedStrings[275] ?? (Decode(275, 3865, 8)));
        }
            
        /// <summary>
        /// Nine bytes from 3873 to 3881.
        /// </summary>
        public static string GetString276() {
            return (CachedStrings[276] ?? (Decode(276, 3873, 9)));
        }
            
        /// <summary>
        /// Fourteen bytes, 3882 through 3895.
        /// </summary>
        public static string GetString277() {
            return (CachedStrings[277] ?? (Decode(277, 3882, 14)));
        }
            
        public static string GetString278() {
            return (CachedStrings[278] ?? (Decode(278, 3896, 3)));
        }
            
        /// <summary>
        /// A single byte at 3899, followed by another single byte at 3900 for GetString280.
        /// </summary>
        public static string GetString279() {
            return (CachedStrings[279] ?? (Decode(279, 3899, 1)));
        }
            
        public static string GetString280() {
            return (CachedStrings[280] ?? (Decode(280, 3900, 1)));
        }
            
        public static string GetString281() {
            return (CachedStrings[281] ?? (Decode(281, 3901, 6)));
        }
            
        public static string GetString282() {
            return (CachedStrings[282] ?? (Decode(282, 3907, 4)));
        }
            
        /// <summary>
        /// Six bytes from 3911 to 3916, the same as GetString284 after it.
        /// </summary>
        public static string GetString283() {
            return (CachedStrings[283] ?? (Decode(283, 3911, 6)));
        }
            
        public static string GetString284() {
            return (CachedStrings[284] ?? (Decode(284, 3917, 6)));
        }
            
        public static string GetString285() {
            return (CachedStrings[285] ?? (Decode(285, 3923, 13)));
        }
            
        /// <summary>
        /// Eleven bytes from 3936 to 3946.
        /// </summary>
        public static string GetString286() {
            return (CachedStrings[286] ?? (Decode(286, 3936, 11)));
        }
            
        public static string GetString287() {
            return (CachedStrings[287] ?? (Decode(287, 3947, 6)));
        }
            
        public static string GetString288() {
            return (CachedStrings[288] ?? (Decode(288, 3953, 5)));
        }
            
        /// <summary>
        /// Two bytes, 3958 and 3959.
        /// </summary>
        public static string GetString289() {
            return (CachedStrings[289] ?? (Decode(289, 3958, 2)));
        }
            
        public static string GetString290() {
            return (CachedStrings[290] ?? (Decode(290, 3960, 4)));
        }
            
        public static string GetString291() {
            return (CachedStrings[291] ?? (Decode(291, 3964, 7)));
        }
            
        /// <summary>
        /// Eight bytes from 3971 to 3978.
        /// </summary>
        public static string GetString292() {
            return (CachedStrings[292] ?? (Decode(292, 3971, 8)));
        }
            
        public static string GetString293() {
            return (CachedStrings[293] ?? (Decode(293, 3979, 10)));
        }
            
        /// <summary>
        /// Ten bytes from 3989 to 3998, the same length as GetString293 before it.
        /// </summary>
        public static string GetString294() {
            return (CachedStrings[294] ?? (Decode(294, 3989, 10)));
        }
            
        public static string GetString295() {
            return (CachedStrings[295] ?? (Decode(295, 3999, 6)));
        }
            
        /// <summary>
        /// Fifteen bytes from 4005 through 4019.
        /// </summary>
        public static string GetString296() {
            return (CachedStrings[296] ?? (Decode(296, 4005, 15)));
        }
            
        public static string GetString297() {
            return (CachedStrings[297] ?? (Decode(297, 4020, 14)));
        }
            
        /// <summary>
        /// Sixteen bytes, 4034 to 4049, followed by another 16-byte range at 4050.
        /// </summary>
        public static string GetString298() {
            return (CachedStrings[298] ?? (Decode(298, 4034, 16)));
        }
            
        public static string GetString299() {
            return (CachedStrings[299] ?? (Decode(299, 4050, 16)));
        }
            
        public static string GetString300() {
            return (CachedStrings[300] ?? (Decode(300, 4066, 5)));
        }
            
        /// <summary>
        /// Forty-three bytes from 4071 to 4113, the last long range before the final one.
        /// </summary>
        public static string GetString301() {
            return (CachedStrings[301] ?? (Decode(301, 4071, 43)));
        }
            
        public static string GetString302() {
            return (CachedStrings[302] ?? (Decode(302, 4114, 16)));
        }
            
        /// <summary>
        /// Nine bytes from 4130 to 4138, then a single byte at 4139.
        /// </summary>
        public static string GetString303() {
            return (CachedStrings[303] ?? (Decode(303, 4130, 9)));
        }
            
        public static string GetString304() {
            return (CachedStrings[304] ?? (Decode(304, 4139, 1)));
        }
            
        public static string GetString305() {
            return (CachedStrings[305] ?? (Decode(305, 4140, 8)));
        }
            
        /// <summary>
        /// Five bytes, 4148 to 4152.
        /// </summary>
        public static string GetString306() {
            return (CachedStrings[306] ?? (Decode(306, 4148, 5)));
        }
            
        public static string GetString307() {
            return (CachedStrings[307] ?? (Decode(307, 4153, 12)));
        }
            
        /// <summary>
        /// Ten bytes from 4165 to 4174.
        /// </summary>
        public static string GetString308() {
            return (CachedStrings[308] ?? (Decode(308, 4165, 10)));
        }
            
        public static string GetString309() {
            return (CachedStrings[309] ?? (Decode(309, 4175, 15)));
        }
            
        /// <summary>
        /// Ten bytes from 4190 through 4199.
        /// </summary>
        public static string GetString310() {
            return (CachedStrings[310] ?? (Decode(310, 4190, 10)));
        }
            
        public static string GetString311() {
            return (CachedStrings[311] ?? (Decode(311, 4200, 7)));
        }
            
        /// <summary>
        /// A single byte at 4207, between seven-byte and fifteen-byte neighbours.
        /// </summary>
        public static string GetString312() {
            return (CachedStrings[312] ?? (Decode(312, 4207, 1)));
        }
            
        public static string GetString313() {
            return (CachedStrings[313] ?? (Decode(313, 4208, 15)));
        }
            
        /// <summary>
        /// Six bytes, 4223 to 4228.
        /// </summary>
        public static string GetString314() {
            return (CachedStrings[314] ?? (Decode(314, 4223, 6)));
        }
            
        public static string GetString315() {
            return (CachedStrings[315] ?? (Decode(315, 4229, 9)));
        }
            
        /// <summary>
        /// Nine bytes from 4238 to 4246, the same count as GetString315 before it.
        /// </summary>
        public static string GetString316() {
            return (CachedStrings[316] ?? (Decode(316, 4238, 9)));
        }
            
        public static string GetString317() {
            return (CachedStrings[317] ?? (Decode(317, 4247, 8)));
        }
            
        /// <summary>
        /// Sixteen bytes from 4255 through 4270.
        /// </summary>
        public static string GetString318() {
            return (CachedStrings[318] ?? (Decode(318, 4255, 16)));
        }
            
        public static string GetString319() {
            return (CachedStrings[319] ?? (Decode(319, 4271, 25)));
        }
            
        /// <summary>
        /// Fifteen bytes, 4296 to 4310.
        /// </summary>
        public static string GetString320() {
            return (CachedStrings[320] ?? (Decode(320, 4296, 15)));
        }
            
        /// <summary>
        /// The last range: 40 bytes from 4311 through 4350, so the getters together read offsets 0
        /// up to 4351. EncodedData must hold at least 4351 bytes, or this call throws
        /// ArgumentOutOfRangeException and slot 321 stays null.
        /// </summary>
        public static string GetString321() {
            return (CachedStrings[321] ?? (Decode(321, 4311, 40)));
        }
    }
    #pragma warning restore
}
