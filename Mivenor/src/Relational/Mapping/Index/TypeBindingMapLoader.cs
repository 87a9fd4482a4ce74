using System;
using Mivenor.Logging;
using Mivenor.Relational.Mapping.Fluent;
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Mapping.Index
{
/// <summary>
/// Loads a binding map from the type's implementation of <see cref="IFluentMap"/>.
/// </summary>
public class TypeBindingMapLoader : IBindingMapLoader
{
private readonly Type _type;

///<summary>
/// Creates a new instance of the <see cref="TypeBindingMapLoader"/> class.
///</summary>
public TypeBindingMapLoader(Type type)
{
_type = type;
}

///<summary>
/// Expects the type to be an implementation of the <see cref="IFluentMap"/> interface, and returns the <see cref="IBindingMap"/> object
/// that an instance of the type returns.
///</summary>
public IBindingMap GetMap()
{
// A new instance is created on every call, so the type needs a public parameterless constructor.
try
{
// Create an instance of the type.
IFluentMap map = Activator.CreateInstance(_type) as IFluentMap;
// Return its map.
return map.GetMap();
}
catch (Exception ex)
{
Console.WriteLine(ex);
LogManager.LogError(ex);
// Bare throw keeps the original stack trace after printing and logging.
throw;
}
}
}
}
