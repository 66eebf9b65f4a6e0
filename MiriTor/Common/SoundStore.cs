/*
 * Plays short notification sounds, keeping one output device per SoundsEnum value from
 * construction and an audio file reader per value once SetSound loads a file. SetSound must run
 * before PlaySound or SetVolume for a value, since both do nothing until a reader exists.
 */
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriTor.Common
{
    public class SoundStore
    {
        private readonly Dictionary<SoundsEnum, WaveOutEvent> _sounds = new();
        private readonly Dictionary<SoundsEnum, AudioFileReader> _audioFiles = new();
        public SoundStore()
        {
            foreach (SoundsEnum sound in Enum.GetValues(typeof(SoundsEnum)))
            {
                _sounds.Add(sound, new WaveOutEvent());
            }
        }

        /// <summary>
        /// A null or empty path is ignored and leaves any sound already loaded for that value in
        /// place.
        /// </summary>
        public void SetSound(SoundsEnum sound, string soundFile)
        {
            if (string.IsNullOrEmpty(soundFile))
                return;
            if (_audioFiles.ContainsKey(sound))
            {
                // The device is stopped and the old reader disposed before Init binds the device to
                // the new one.
                _sounds[sound].Stop();
                _audioFiles[sound].Dispose();
                _audioFiles.Remove(sound);
            }

            var audioFile = new AudioFileReader(soundFile);
            _audioFiles.Add(sound, audioFile);
            _sounds[sound].Init(audioFile);
        }
        public void PlaySound(SoundsEnum sound)
        {
            if (_sounds.ContainsKey(sound) && _audioFiles.ContainsKey(sound))
            {
                _sounds[sound].Stop();
                // Stopping and rewinding to zero makes a repeated trigger restart the clip from
                // its beginning.
                _audioFiles[sound].CurrentTime = TimeSpan.Zero;

                _sounds[sound].Play();
            }
            return;
        }

        public void SetVolume(SoundsEnum sound, float volume)
        {
            // Volume lives on the reader, so a later SetSound for the same value starts a fresh
            // reader and the volume must be set again.
            if (_audioFiles.ContainsKey(sound))
            {
                _audioFiles[sound].Volume = volume;
            }
        }
    }
}
