/*
 * Base shared by the option interfaces here; it only supplies the option id.
 */
using IxvoNo.Common.StatefulEvent;
using UnityEngine;

namespace IxvoNo.Interfaces.Products.Options
{
    public interface IBaseOption
    {
        string GetOptionId();
    }
}
