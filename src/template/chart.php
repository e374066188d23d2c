<?php // Chart {{ChartName}} of table {{TblName}}
$chart = ["id" => "{{ChartVar}}", "table" => "{{TblVar}}"]; ?>
