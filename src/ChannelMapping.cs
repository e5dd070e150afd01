/*
 * Tracks which migration device an application channel maps to. Each added or removed candidate
 * triggers a recount, which updates the bound flags and picks the device only when exactly one
 * candidate remains.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Vector.HardwareConfigurator.Model.AbstractDataModel;

namespace Vector.HardwareConfigurator.Migration
{
    public class ChannelMapping : ObservableObject
    {
        /// <summary>
        /// Starts true because the candidate list starts empty, matching what OnCandidatesChanged
        /// sets for zero candidates.
        /// </summary>
        private bool mHasNoDevice = true;
        private bool mHasTooManyDevices;
        public List<MigrationDevice> DeviceCandidates = new List<MigrationDevice>();

        public ChannelMapping(ApplicationChannel applicationChannel)
        {
            AppChannel = applicationChannel;
        }

        public ApplicationChannel AppChannel { get; set; }
        public MigrationDevice Device { get; set; }
        public string SegmentName { get; set; }

        public bool HasTooManyDevices
        {
            get { return mHasTooManyDevices; }
            set
            {
                Set(ref mHasTooManyDevices, value, "HasTooManyDevices");
            }
        }

        public bool HasNoDevice
        {
            get { return mHasNoDevice; }
            set
            {
                Set(ref mHasNoDevice, value, "HasNoDevice");
            }
        }

        public void AddCandidate(MigrationDevice device)
        {
            DeviceCandidates.Add(device);
            OnCandidatesChanged();
        }

        public void RemoveCandidate(MigrationDevice device)
        {
            DeviceCandidates.Remove(device);
            OnCandidatesChanged();
        }

        /// <summary>
        /// Maps the candidate count to the flags: 0 sets HasNoDevice, 1 selects that device, and 2
        /// or more sets HasTooManyDevices. Device is not touched for 0 or many candidates, so it
        /// keeps any earlier pick.
        /// </summary>
        private void OnCandidatesChanged()
        {
            switch (DeviceCandidates.Count)
            {
                case 0:
                    HasNoDevice = true;
                    HasTooManyDevices = false;
                    break;
                case 1:
                    Device = DeviceCandidates.First();
                    HasNoDevice = false;
                    HasTooManyDevices = false;
                    break;
                default:
                    HasNoDevice = false;
                    HasTooManyDevices = true;
                    break;
            }
        }

        public ChannelMapping ShallowCopy()
        {
            // MemberwiseClone copies field references, so the copy and the original share one
            // DeviceCandidates list, and changes made through either show in both.
            return (ChannelMapping) MemberwiseClone();
        }
    }
}
