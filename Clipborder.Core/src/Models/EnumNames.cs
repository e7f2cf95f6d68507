/*
 * Declares history-versus-snippet item kinds and three sequential modes: Normal, Fifo and Filo.
 */
namespace Clipborder.Core.Models;

public enum ItemKind { History = 0, Snippet = 1 }

public enum SequentialMode { Normal = 0, Fifo = 1, Filo = 2 }
