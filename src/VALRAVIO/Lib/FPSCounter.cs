/*
 * Estimates frames per second as the reciprocal of the mean of the last 10 intervals, taken from
 * Time.deltaTime or from the change in Environment.TickCount between calls. A queue holds the 9
 * previous intervals and CommonSum keeps their running sum.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace VALRAVIO.Lib
{
    class FPSCounter
    {
        private Queue<float> timeIntervalList;
        public enum DeltaType
        {
            System,
            Unity
        };

        double CommonSum = 0;
        int avgNum = 10;
        DeltaType type;

        int oldTime;


        public FPSCounter(DeltaType type)
        {
            this.type = type;
            if (type == FPSCounter.DeltaType.System)
            {
                oldTime = System.Environment.TickCount;
            }

            // Seeded with zeros, so early results run high: at a steady 0.02 s the first call
            // gives 1/0.002 = 500 and the tenth gives 50.
            timeIntervalList = new Queue<float>(avgNum - 1);
            for (int i = 0; i < avgNum - 1; i++)
            {
                timeIntervalList.Enqueue(0);
            }
        }

        public double GetFPS()
        {
            float deltaTime = CalcDeltaTime();
            // A zero interval, such as two System calls with no TickCount change, returns 0 and
            // does not enter the average.
            if (deltaTime == 0)
            {
                return 0;
            }

            return UpdateFPS(deltaTime);
        }

        private double UpdateFPS(float deltaTime)
        {
            float old = timeIntervalList.Dequeue();
            timeIntervalList.Enqueue(deltaTime);

            double fps = 0;
            // CommonSum still holds the 9 queued intervals from before this call, so adding
            // deltaTime averages 10 samples.
            double avg = (CommonSum + deltaTime) / avgNum;

            if (avg != 0)
            {
                fps = 1 / avg;
            }

            CommonSum += (deltaTime - old);


            return fps;

        }


        private float CalcDeltaTime()
        {
            float DeltaTime = 0;
            switch (type)
            {
                case DeltaType.Unity:
                    DeltaTime = Time.deltaTime;
                    break;
                case DeltaType.System:
                    DeltaTime = (float)(System.Environment.TickCount - oldTime) / 1000;
                    oldTime = System.Environment.TickCount;
                    break;
                default:
                    break;
            }

            return DeltaTime;
        }

    }
}
