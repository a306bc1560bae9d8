/*
 * Names the three kinds of step in a text diff: delete, insert, keep.
 */
using System.Security.Cryptography;

namespace DiffMatchPatch
{
    public enum Operation { DELETE, INSERT, EQUAL }
}
