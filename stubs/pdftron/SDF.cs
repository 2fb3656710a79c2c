// Stand-in for PDFTron: pdftron.SDF (low-level objects and the security handler registry).
// The registry records what is registered; PDFDoc.InitSecurityHandler asks the "Standard" handler
// about an encrypted file.
using System.Collections.Generic;

namespace pdftron.SDF
{
    /// <summary>
    /// A low-level object. The stand-in reads no document content, so every Obj is an empty
    /// dictionary; an annotation keeps its own data on the Obj it wraps.
    /// </summary>
    public class Obj
    {
        /// <summary>The annotation data this object belongs to, shared by every Annot made from it.</summary>
        internal object Owner;

        internal Obj()
        {
        }

        /// <summary>Looks up a dictionary entry; as the dictionary is empty, Value() is null.</summary>
        public DictIterator Get(string key)
        {
            return new DictIterator(null);
        }

        public string GetAsPDFText()
        {
            return "";
        }
    }

    public class DictIterator
    {
        private readonly Obj value;

        internal DictIterator(Obj value)
        {
            this.value = value;
        }

        public Obj Value()
        {
            return value;
        }
    }

    /// <summary>
    /// Base class of a security handler; the program supplies its own. The engine asks it for the
    /// password of an encrypted document (GetAuthorizationData) and reports a refusal
    /// (AuthorizeFailed).
    /// </summary>
    public class SecurityHandler
    {
        public enum Permission
        {
        }

        /// <summary>The stand-in checks no password against a file, so it keeps none.</summary>
        public void InitPassword(string password)
        {
        }

        public virtual bool GetAuthorizationData(Permission p)
        {
            return false;
        }

        public virtual void AuthorizeFailed()
        {
        }
    }

    public delegate SecurityHandler CreateDelegate();

    public class SecurityDescriptor
    {
        public SecurityDescriptor(string guiName, CreateDelegate createFunction)
        {
            CreateFunction = createFunction;
        }

        internal CreateDelegate CreateFunction { get; private set; }
    }

    public class SecurityManager
    {
        private readonly Dictionary<string, SecurityDescriptor> handlers = new Dictionary<string, SecurityDescriptor>();

        internal SecurityManager()
        {
        }

        public void RegisterSecurityHandler(string name, SecurityDescriptor descriptor)
        {
            handlers[name] = descriptor;
        }

        /// <summary>The descriptor registered under name, or null.</summary>
        internal SecurityDescriptor GetHandler(string name)
        {
            SecurityDescriptor descriptor;
            return handlers.TryGetValue(name, out descriptor) ? descriptor : null;
        }
    }

    public static class SecurityManagerSingleton
    {
        private static readonly SecurityManager instance = new SecurityManager();

        public static SecurityManager Instance()
        {
            return instance;
        }
    }
}
