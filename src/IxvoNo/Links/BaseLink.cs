/*
 * Serializable holder for a string id; DisplayValue shows the raw id unless a subclass overrides
 * it.
 */
using System;
using UnityEngine;

namespace IxvoNo.Links
{
    [Serializable]
    public abstract class BaseLink
    {
        [SerializeField]
        protected string id;

        public string RawId => id;

        public virtual string DisplayValue => id;
    }
}
