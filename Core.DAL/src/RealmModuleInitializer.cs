/*
 * Registers the eight listed DBModel classes as Realm's default schema types. A realm opened
 * without an explicit schema list then covers exactly these classes. Call Initialize before such a
 * realm is opened, because the types are added only when it runs. A model class left out of this
 * array is not part of the default schema.
 */
using Realms;
using System;

// Ignore warnings about missing XML comments
#pragma warning disable 1591

internal class RealmModuleInitializer
{
    public static void Initialize()
    {
        global::Realms.Schema.RealmSchema.AddDefaultTypes(new Type[] { typeof(Core.DAL.DBModel.ParameterThreshold),
                                                                       typeof(Core.DAL.DBModel.Project),
                                                                       typeof(Core.DAL.DBModel.Section),
                                                                       typeof(Core.DAL.DBModel.Sensor),
                                                                       typeof(Core.DAL.DBModel.ConcreteMix),
                                                                       typeof(Core.DAL.DBModel.LocalImage),
                                                                       typeof(Core.DAL.DBModel.Plant),
                                                                       typeof(Core.DAL.DBModel.Producer) 
        });
    }
}
