/*
 * Generic contract exposing a controller whose type is tied to the model type.
 */
using System;
using edge.Type;

namespace edge.Type
{
    public interface IApplication<TModel, TController>
        where TController : IController<TModel>
    {
        TController Controller { get; }
    }
}
