/*
 * Wraps an undo or redo failure, keeping only the cause's message and the failing operation's
 * label; the original exception is not attached as its inner exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    [ExcludeFromCodeCoverage]
    public class UndoRedoException : Exception
    {
        /// <summary>
        /// ChangeHistory passes the operation's ToString result, or an empty string when no
        /// operation had been taken yet.
        /// </summary>
        public UndoRedoException(Exception exception, string operationName) : base(exception.Message)
        {
            OperationName = operationName;
        }

        public string OperationName { get; }
    }
}
