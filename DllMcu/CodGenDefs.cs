namespace DllMcu;

internal class CodGenDefs
{
  #region  path: "src/tp_tpsensor_userConfig.h"

  public static string h_1 = @"/**
  ******************************************************************************
  * @file    tp_tpsensor_userConfig.h
  * @author  OBSARO MCU SAE Team
  * @brief   Header file of TPSensor application configuration.
  ******************************************************************************
  * @attention
  *
  * Copyright (c) 2022 OBSARO INCORPORATED.
  * All rights reserved.
  *
  * SPDX-License-Identifier: BSD-3-Clause.
  *
  ******************************************************************************
  */";

  public static string h_2 =
    @"#ifndef TP_TPSENSOR_USERCONFIG_H
#define TP_TPSENSOR_USERCONFIG_H

#include ""tp_tpsensor_type.h""
#include ""tp_pdl_tpsensor.h""

#define TPSENSOR_UART_INTERFACE                       ({5})

#if (TPSENSOR_UART_INTERFACE == true)
// Select a UART for TPSensor Designer communication
#define TPSENSOR_UART_INSTANCE                  __TPSENSOR_UART_{6}__
#endif

// Select a timer for TPSensor active scan rate setting
#define TPSENSOR_TIMER_INSTANCE                 __TPSENSOR_{7}__

#define __TPSENSOR_NOLOWPOWERMODE_NONE__              (0)
#define __TPSENSOR_LOWPOWERMODE_STOP__                (1)
#define __TPSENSOR_LOWPOWERMODE_STANDBY__             (2)

#define TPSENSOR_LOWPOWER_MODE      __TPSENSOR_NOLOWPOWERMODE_NONE__

#define TPSENSOR_SCAN_FREQ_CNT                        ({3})

#define TPSENSOR_CONDUCTED_NOISE_IMMUNITY_ENABLE      ({4})

#define TPSENSOR_SENSOR_COUNT                         ({0})

";

  public static string h_3 =
    @"//
// TPSENSOR Sensor Prototypes
// These prototypes enable access to sensors
// from the application.
//";
  #endregion

  #region  path: "src/tp_tpsensor_userConfig.c"

  public static string s_1 =
    @"
/**
  ******************************************************************************
  * @file    tp_tpsensor_userConfig.c
  * @author  OBSARO MCU SAE Team
  * @brief   TPSensor application configuration file
  ******************************************************************************
  * @attention
  *
  * Copyright (c) 2022 OBSARO INCORPORATED.
  * All rights reserved.
  *
  * SPDX-License-Identifier: BSD-3-Clause.
  *
  ******************************************************************************
  */


#include ""tp_tpsensor_userConfig.h""
#include ""tp_pdl_tpsensor.h""
";

  public static string s_2 =
    @"

";
  #endregion
}
