/*
 * Holds one answer whose kind is picked by at, and ToString renders only the value that matches
 * that kind; the other value properties are ignored.
 */
using System;
using System.Collections.Generic;

namespace VeldaTro.Britenix.Portable.Library
{
	public class Answer 
    {
        public AnswerType at { get; set; }
        public int IntegerAnswer { get; set; }
        public string CharacterAnswer { get; set; }
        public List<string> MulResAnswer { get; set; }
        public string SinResAnswer { get; set; }

        public override string ToString()
        {
            switch (at)
            {
                case AnswerType.Multi:
                    // Each item is followed by a space, so items "a" and "b" give "a b " with a
                    // trailing space; a null MulResAnswer throws in the foreach.
                    string strOut = "";
                    foreach (string str in MulResAnswer)
                    {
                        strOut += str + " ";
                    }
                    return strOut;
                case AnswerType.Single:
                    return SinResAnswer;
                case AnswerType.Character:
                    return CharacterAnswer;
                case AnswerType.Integer:
                    return IntegerAnswer.ToString();
                default:
                    return "NO ANSWERS AVAILABLE";
            }
        }

        public Answer()
		{
		}
    }
}
