/*
 * Converts a ClipboardItem to a byte array and builds one from bytes.
 */
using Clipborder.Core.Models;

namespace Clipborder.Core.Abstractions;

public interface ISerializer {
	byte[] Serialize(ClipboardItem item);
	ClipboardItem Deserialize(byte[] bytes);
}
