/*
 * Generic contract exposing a read-only Model of the given type.
 */
using System;

namespace edge.Type
{
    public interface IController<TModel>
    {
        TModel Model { get; }
    }
}
