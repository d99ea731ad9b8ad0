/*
 * Converts a blending control's native level to and from a 0..255 scale. The native level lies
 * between one value meaning full IR and another meaning full VL, and on the 0..255 scale 0 is full
 * IR and 255 is full VL. The constructor reads both end values once. If either end falls outside
 * 0..255 it drops the control, and every later call then takes the unsupported fallback.
 * GetBlendingLevel reads, clamps and scales the control's value; SetBlendingLevel runs the same
 * scaling backwards and writes the result. In constrained mode the two ends of the scale are
 * swapped.
 */
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRImage
{
	internal class BlendingLevel : IDisposable
	{
		/// <summary>
		/// When true, 0 and 255 swap on both get and set, and the unsupported fallback of
		/// GetBlendingLevel becomes 255 instead of 0.
		/// </summary>
		protected bool _constrained;

		/// <summary>
		/// Native control values for pure IR and pure VL. Either may be the larger, and both stay 0
		/// when the control is missing, unsupported or out of range.
		/// </summary>
		protected int _blendingLevelForFullIR;

		protected int _blendingLevelForFullVL;

		protected IBlendingLevelControl _blendingLevelControl;

		public BlendingLevel(IBlendingLevelControl blendingLevel, [MarshalAs(UnmanagedType.U1)] bool constrained)
		{
			int levelForFullIR = 0;
			_constrained = constrained;
			_blendingLevelForFullIR = 0;
			_blendingLevelForFullVL = 0;
			_blendingLevelControl = blendingLevel;
			IBlendingLevelControl blendingLevelControl = _blendingLevelControl;
			if (blendingLevelControl != null && blendingLevelControl.IsBlendingLevelAdjustmentSupported())
			{
				_blendingLevelForFullIR = blendingLevel.GetImageTypeCompatibleBlendingLevelValueForFullIR();
				int blendingLevelForFullVL = (_blendingLevelForFullVL = blendingLevel.GetImageTypeCompatibleBlendingLevelValueForFullVL());
				levelForFullIR = _blendingLevelForFullIR;
				// Dropping the control here makes IsBlendingLevelAdjustmentSupported fail later
				// through the null check.
				if (levelForFullIR < 0 || levelForFullIR > 255 || blendingLevelForFullVL < 0 || blendingLevelForFullVL > 255)
				{
					_blendingLevelControl = null;
					_blendingLevelForFullVL = 0;
					_blendingLevelForFullIR = 0;
				}
			}
		}

		private BlendingLevel()
		{
		}

		private void ReleaseControl()
		{
			_blendingLevelControl = null;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsBlendingLevelAdjustmentSupported()
		{
			IBlendingLevelControl blendingLevelControl = _blendingLevelControl;
			// Equal ends leave no range to scale over, so they also count as unsupported.
			if (blendingLevelControl != null && blendingLevelControl.IsBlendingLevelAdjustmentSupported() && _blendingLevelForFullIR != _blendingLevelForFullVL)
			{
				return true;
			}
			return false;
		}

		public int GetBlendingLevel()
		{
			if (!IsBlendingLevelAdjustmentSupported())
			{
				return (!_constrained) ? 0 : 255;
			}
			int level = _blendingLevelControl.GetImageTypeCompatibleBlendingLevelValue();
			int limit = Math.Min(_blendingLevelForFullVL, _blendingLevelForFullIR);
			// An out-of-range control value is clamped to the nearer end and written back, so a
			// read can change the control.
			if (level < limit)
			{
				level = limit;
				_blendingLevelControl.SetImageTypeCompatibleBlendingLevelValue(limit);
			}
			else
			{
				limit = Math.Max(_blendingLevelForFullVL, _blendingLevelForFullIR);
				if (level > limit)
				{
					level = limit;
					_blendingLevelControl.SetImageTypeCompatibleBlendingLevelValue(limit);
				}
			}
			if (level == _blendingLevelForFullIR)
			{
				level = 0;
			}
			else if (level == _blendingLevelForFullVL)
			{
				level = 255;
			}
			else
			{
				level -= Math.Min(_blendingLevelForFullVL, _blendingLevelForFullIR);
				// Example: ends IR 10 and VL 20 with control value 15 give 15-10=5, an integer
				// step of 256/(10+1)=23, and a result of 115. With the ends swapped (IR 20, VL 10)
				// the result flips to 255-115=140. Inner values never become 0 or 255, so they
				// cannot be confused with the ends.
				level = 256 / (Math.Abs(_blendingLevelForFullVL - _blendingLevelForFullIR) + 1) * level;
				if (_blendingLevelForFullIR > _blendingLevelForFullVL)
				{
					level = 255 - level;
				}
			}
			if (!_constrained)
			{
				return level;
			}
			// The divisor below is 256/256=1, so only the ends 0 and 255 swap; values in between
			// pass through unchanged.
			if (level == 255)
			{
				return 0;
			}
			if (level == 0)
			{
				return 255;
			}
			return level / (256 / (Math.Abs(255 - 0) + 1));
		}

		public int SetBlendingLevel(int level)
		{
			if (!IsBlendingLevelAdjustmentSupported())
			{
				return 255;
			}
			// The returned value is the clamped request, not the native value sent to the control.
			int appliedLevel = level;
			int scaledLevel = level;
			bool constrained = _constrained;
			if (level < 0)
			{
				scaledLevel = 0;
				appliedLevel = 0;
			}
			else if (level > 255)
			{
				scaledLevel = 255;
				appliedLevel = 255;
			}
			if (constrained)
			{
				switch (scaledLevel)
				{
				case 0:
					scaledLevel = 255;
					break;
				case 255:
					scaledLevel = 0;
					break;
				default:
					// As in GetBlendingLevel, the multiplier is 1, so only 0 and 255 are swapped.
					scaledLevel = 256 / (Math.Abs(255 - 0) + 1) * scaledLevel;
					break;
				}
			}
			int controlValue;
			if (scaledLevel == 0)
			{
				controlValue = _blendingLevelForFullIR;
			}
			else if (scaledLevel == 255)
			{
				controlValue = _blendingLevelForFullVL;
			}
			else
			{
				int blendingLevelForFullIR = _blendingLevelForFullIR;
				int blendingLevelForFullVL = _blendingLevelForFullVL;
				int orientedLevel;
				if (blendingLevelForFullIR > blendingLevelForFullVL)
				{
					orientedLevel = 255 - scaledLevel;
				}
				else
				{
					orientedLevel = scaledLevel;
				}
				// Inverse of GetBlendingLevel: with IR 10 and VL 20, level 115 gives offset
				// 115/23=5 and control value 15. The flip above undoes the one applied when IR is
				// the larger end, so IR 20, VL 10 and level 140 also return to 15.
				int offset = orientedLevel / (256 / (Math.Abs(blendingLevelForFullVL - blendingLevelForFullIR) + 1));
				controlValue = Math.Min(_blendingLevelForFullVL, _blendingLevelForFullIR) + offset;
			}
			_blendingLevelControl.SetImageTypeCompatibleBlendingLevelValue(controlValue);
			return appliedLevel;
		}

		public int GetBlendingLevelForVLData()
		{
			return GetBlendingLevel();
		}

		public int GetBlendingLevelForIRData()
		{
			int blendingLevel = GetBlendingLevel();
			// The IR weight is the complement of the VL weight, so a VL level of 200 gives 55.
			return 255 - blendingLevel;
		}

		public static int NormalizeBlendingLevel(int blendingLevel)
		{
			if (blendingLevel < 0)
			{
				return 0;
			}
			return (blendingLevel > 255) ? 255 : blendingLevel;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Only the reference is cleared; the control object itself is not disposed here.
			if (disposing)
			{
				_blendingLevelControl = null;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
