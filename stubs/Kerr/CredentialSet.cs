// Stand-in for Kenny Kerr's credential library (Kerr): the members this product calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Kerr
{
    /// <summary>A credential confirmed in this session (only its target is kept, no password).</summary>
    public class Credential
    {
        internal Credential(string targetName)
        {
            TargetName = targetName;
        }

        public string TargetName { get; private set; }

        public void Delete()
        {
            CredentialSet.Remove(TargetName);
        }
    }

    /// <summary>A snapshot of the credentials confirmed in this session.</summary>
    public class CredentialSet : IEnumerable<Credential>, IDisposable
    {
        private static readonly List<Credential> fStore = new List<Credential>();
        private readonly List<Credential> fItems;

        public CredentialSet()
        {
            lock (fStore)
            {
                fItems = new List<Credential>(fStore);
            }
        }

        internal static void Add(Credential credential)
        {
            Remove(credential.TargetName);
            lock (fStore)
            {
                fStore.Add(credential);
            }
        }

        internal static void Remove(string targetName)
        {
            lock (fStore)
            {
                fStore.RemoveAll(c => c.TargetName == targetName);
            }
        }

        public IEnumerator<Credential> GetEnumerator()
        {
            return fItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            fItems.Clear();
        }
    }
}
