/*
 * Memberless class: reflective method lookups on an instance find only what object itself
 * declares.
 */
using System;
using com.drarezo;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.managers;
using UnityEngine;
using Random = System.Random;

namespace com.drarezo.operator112.gamelogic.expressions
{
    public class EmptyFuncLibrary
    {
        public EmptyFuncLibrary()
        {
        }
    }
}
