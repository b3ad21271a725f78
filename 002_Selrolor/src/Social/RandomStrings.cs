/*
 * Builds random pronounceable placeholder text from UnityEngine.Random. Each generated word is an
 * optional leading consonant followed by one to four vowel-consonant pairs.
 */
using UnityEngine;

namespace Selrolor.Social
{
    public static class RandomStrings
    {
        private const string VOCALS = "aeiou";
        private const string CONSONANTS = "bcdfghjklmnpqrstvwxyz";

        private static string GetRandomChar(string group)
        {
            return group.Substring(Random.Range(0, group.Length), 1);
        }

        public static string RandomName()
        {
            // Integer Random.Range excludes its maximum, so there are one to three words. Each is
            // followed by a space, the last one included.
            int length = Random.Range(1, 4);
            string word = string.Empty;

            for (int i = 0; i < length; i++)
            {
                int nSyllables = Random.Range(1, 5);

                if (Random.value > 0.5f)
                    word += GetRandomChar(CONSONANTS);

                for (int j = 0; j < nSyllables; j++)
                {
                    word += GetRandomChar(VOCALS);
                    word += GetRandomChar(CONSONANTS);
                }

                word += " ";
            }

            return word;
        }

        public static string RandomText(int maxCharacters, bool withSpaces = true)
        {
            string word = string.Empty;
            int i = 0;

            // The length check runs only between words, so the result can pass maxCharacters by up
            // to nine characters; a word is at most ten with its space. A maxCharacters of zero or
            // less returns an empty string.
            while (word.Length < maxCharacters)
            {
                int nSyllables = Random.Range(1, 5);

                if (Random.value > 0.5f)
                    word += GetRandomChar(CONSONANTS);

                for (int j = 0; j < nSyllables; j++)
                {
                    word += GetRandomChar(VOCALS);
                    word += GetRandomChar(CONSONANTS);
                }

                if (withSpaces) {
                    word += " ";
                }
                
                i++;
            }


            return word;
        }
    }
}
