/*
 * Keeps a process-wide registry of access restrictors in two lists: types that are instantiated
 * again for every check, and shared instances that are reused across checks. Registration rejects
 * duplicates. Type registration also requires a public parameterless constructor, which
 * CreateRestrictions relies on when it builds instances through Activator. Each list is guarded by
 * a lock on the list itself, so registering and building a restriction set can happen from
 * different threads. CreateRestrictions returns a new list with all singletons first, then one
 * fresh instance per registered type, in registration order.
 */
using LorroLor.Moderation2.API.Interfaces;
using LorroLor.Moderation2.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorroLor.Moderation2.API.Models
{
    public static class AccessRestrictions
    {
        /// <summary>
        /// Registered types, each constructed anew on every CreateRestrictions call; the list never
        /// holds the same type twice.
        /// </summary>
        private static List<Type> m_TransientAccessRestrictors { get; set; } = new List<Type>();
        /// <summary>
        /// Shared instances returned as they are by every CreateRestrictions call. Two different
        /// instances of the same type may both be registered.
        /// </summary>
        private static List<IAccessRestrictor> m_SingletonAccessRestrictors { get; set; } = new List<IAccessRestrictor>();

        public static void RegisterTransient<T>() where T : IAccessRestrictor
        {
            // This check runs at registration, so a type that Activator.CreateInstance could not
            // build fails here instead of during a player check.
            if (typeof(T).GetConstructor(Type.EmptyTypes) == null)
            {
                throw new NoParameterlessConstructorException("No parameter-less public constructor for type '" + typeof(T).Name + "'");
            }

            lock (m_TransientAccessRestrictors)
            {
                if (m_TransientAccessRestrictors.Contains(typeof(T)))
                {
                    throw new RestrictorAlreadyRegisteredException("Restrictor of type '" + typeof(T).FullName + "' is already registered.");
                }
                m_TransientAccessRestrictors.Add(typeof(T));
            }
        }

        public static void RegisterSingleton(IAccessRestrictor instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            lock (m_SingletonAccessRestrictors)
            {
                if (m_SingletonAccessRestrictors.Contains(instance))
                {
                    throw new RestrictorAlreadyRegisteredException("Restrictor of type '" + instance.GetType().FullName + "' is already registered.");
                }
                m_SingletonAccessRestrictors.Add(instance);
            }
        }

        /// <summary>
        /// Removing a type that is not registered does nothing.
        /// </summary>
        public static void DeregisterTransient<T>() where T : IAccessRestrictor
        {
            lock (m_TransientAccessRestrictors)
            {
                if (m_TransientAccessRestrictors.Contains(typeof(T)))
                {
                    m_TransientAccessRestrictors.Remove(typeof(T));
                }
            }
        }

        /// <summary>
        /// A null argument throws, but removing an unregistered instance is silently ignored.
        /// </summary>
        public static void DeregisterSingleton(IAccessRestrictor instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            lock (m_SingletonAccessRestrictors)
            {
                if (m_SingletonAccessRestrictors.Contains(instance))
                {
                    m_SingletonAccessRestrictors.Remove(instance);
                }
            }
        }

        public static T GetSingletonInstance<T>() where T : IAccessRestrictor
        {
            lock (m_SingletonAccessRestrictors)
            {
                // Matches the exact runtime type, so an instance of a subclass of T is not found.
                // When several instances of T are registered, the earliest one is returned.
                IAccessRestrictor restrictor = m_SingletonAccessRestrictors.FirstOrDefault(x => x.GetType() == typeof(T));
                if (restrictor == null)
                {
                    throw new RestrictorNotFoundException("Failed to find a singleton restrictor instance of type " + typeof(T).Name);
                }
                return (T)restrictor;
            }
        }

        public static List<IAccessRestrictor> CreateRestrictions()
        {
            List<IAccessRestrictor> restrictions = new List<IAccessRestrictor>();
            // The two locks are taken one after the other and never nested, and no other method
            // holds both at once.
            lock (m_SingletonAccessRestrictors)
            {
                foreach (var item in m_SingletonAccessRestrictors)
                {
                    restrictions.Add(item);
                }
            }
            lock (m_TransientAccessRestrictors)
            {
                foreach (var type in m_TransientAccessRestrictors)
                {
                    // The constructor runs while the transient lock is held, and any exception it
                    // throws propagates out of this method.
                    var instance = Activator.CreateInstance(type);
                    // The constraint on RegisterTransient means every stored type implements
                    // IAccessRestrictor, so this test passes for each one.
                    if (instance is IAccessRestrictor restrictor)
                    {
                        restrictions.Add(restrictor);
                    }
                }
            }
            return restrictions;
        }
    }

    /// <summary>
    /// Thrown by RegisterTransient when a type has no public parameterless constructor.
    /// </summary>
    public sealed class NoParameterlessConstructorException : Exception
    {
        public NoParameterlessConstructorException(string msg)
            :base(msg)
        {

        }
    }
}
